/*
 * Writes an editor face plate into the project's XML text as one self-closing FacePlate element.
 * Apart from the factory override, the only thing this type adds is Serialize, so the base face
 * plate holds all of the state. Each linked tag is stored as its ID, and each range limit is
 * stored as an invariant-culture number.
 */
using System;
using System.Globalization;
using System.Text;

using IS.Core;
using IS.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;

namespace IS.Editor
{
    public class EditorFacePlate_Controller : FacePlate_Controller 
    {

        #region Econs

        public EditorFacePlate_Controller(ISCanvasController parent)
            : base(parent)
        {           
        }        

        /// <summary>
        /// Returns the editor type, so face plates built through this factory serialize with the
        /// editor format below.
        /// </summary>
        protected override FacePlate_Controller CreateInstance(IS.Controls.ISCanvasController parent)
        {
            return new EditorFacePlate_Controller(parent);
        }
        #endregion

        #region Serialize
        public override void Serialize(StringBuilder sb)
        {
            // The placeholder numbers do not follow the attribute order. SP2 is {22}, and PV and
            // AL are {10} and {11}, so a new attribute needs the next free index with its argument
            // appended last. A null tag writes an empty attribute: with no SP linked, the text
            // holds SP="". IncludeCascadeMode goes through String.Format's default formatting, not
            // the invariant culture.
            sb.AppendLine(String.Format("<FacePlate SP=\"{0}\" SP2=\"{22}\" OP=\"{1}\" PV=\"{10}\" AL=\"{11}\" " +
                "LL=\"{2}\" L=\"{3}\"  H=\"{4}\"  HH=\"{5}\" KP=\"{6}\" TI=\"{7}\" TD=\"{8}\" Mode=\"{9}\" " +
                "LStatus=\"{12}\" LLStatus=\"{13}\" HStatus=\"{14}\" HHStatus=\"{15}\"" +
                " OPMinimum=\"{16}\" OPMaximum=\"{17}\" PVMinimum=\"{18}\" PVMaximum=\"{19}\" " +
                "Mode2=\"{20}\" IncludeCascadeMode=\"{21}\" />",
                SP == null ? "" : SP.ID.ToString(),
                OP == null ? "" : OP.ID.ToString(),
                LL == null ? "" : LL.ID.ToString(),
                L == null ? "" : L.ID.ToString(),
                H == null ? "" : H.ID.ToString(),
                HH == null ? "" : HH.ID.ToString(),
                KP == null ? "" : KP.ID.ToString(),
                TI == null ? "" : TI.ID.ToString(),
                TD == null ? "" : TD.ID.ToString(),
                Mode == null ? "" : Mode.ID.ToString(),
                PV == null ? "" : PV.ID.ToString(),
                AL == null ? "" : AL.ID.ToString(),
                LStatus == null ? "" : LStatus.ID.ToString(),
                LLStatus == null ? "" : LLStatus.ID.ToString(),
                HStatus == null ? "" : HStatus.ID.ToString(),
                HHStatus == null ? "" : HHStatus.ID.ToString(),
                OPMinimum.ToString(CultureInfo.InvariantCulture),
                OPMaximum.ToString(CultureInfo.InvariantCulture),
                PVMinimum.ToString(CultureInfo.InvariantCulture),
                PVMaximum.ToString(CultureInfo.InvariantCulture),
                Mode2 == null ? "" : Mode2.ID.ToString(),
                IncludeCascadeMode,
                SP2 == null ? "" : SP2.ID.ToString()
                ));
        } 
        #endregion
    }
}
