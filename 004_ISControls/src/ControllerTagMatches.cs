/*
 * Holds a set of configurable text fragments for controllers: a Header pattern plus sixteen short
 * strings whose defaults match their property names. Every property follows one pattern: a getter
 * returns the field, and the setter stores the value and calls OnChange with the property name
 * only when the value differs. XmlSerializer fills these properties by name, using this class's
 * parameterless constructor, so an element missing from the file keeps its default.
 * ConfigurationData creates one instance as a default and persists it as part of its own XML.
 */
using IS.Core;
using IS.Helper;
using System.Xml.Serialization;

namespace IS.Controls
{
    public class ControllerTagMatches : Base
    {
        #region Field(s)
        /// <summary>
        /// These fields start null and are given their defaults only through the property setters
        /// in the constructor.
        /// </summary>
        private string _Header;
        private string _SP;
        private string _OP;
        private string _PV;
        private string _AL;
        private string _LL;
        private string _L;
        private string _H;
        private string _HH;
        private string _K;
        private string _Ti;
        private string _Td;
        private string _mode;
        private string _LAS;
        private string _LLAS;
        private string _HAS;
        private string _HHAS;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// xml serialization requires a default constructor
        /// </summary>
        public ControllerTagMatches()
        {
            // Because each field is still null here, every assignment in this constructor passes
            // the equality guard and calls OnChange once. The Header holds the composite-format
            // placeholders {0} and {1}; formatted with String.Format and the arguments "A" and
            // "B", it would give "A-B.".
            Header = "{0}-{1}.";
            SP = "SP";
            OP = "OP";
            PV = "PV";
            AL = "AL";
            LL = "LL";
            L = "L";
            H = "H";
            HH = "HH";
            K = "K";
            Ti = "Ti";
            Td = "Td";
            mode = "mode";
            LAS = "LAS";
            LLAS = "LLAS";
            HAS = "HAS";
            HHAS = "HHAS";
        }
        #endregion

        #region Properies
        /// <summary>
        /// Gets/Sets <see cref="Header" />
        /// </summary>
        public string Header
        {
            get { return _Header; }
            set
            {
                // String == compares by value, so assigning an equal string is skipped without
                // OnChange, and null over null is skipped as well.
                if (_Header == value)
                    return;

                _Header = value;
                // OnChange receives the property name through nameof, so renaming the property
                // changes the reported name as well.
                OnChange(nameof(Header));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="SP" />
        /// </summary>
        public string SP
        {
            get { return _SP; }
            set
            {
                if (_SP == value)
                    return;

                _SP = value;
                // This uses the same guard-then-notify pattern as Header.
                OnChange(nameof(SP));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="OP" />
        /// </summary>
        public string OP
        {
            get { return _OP; }
            set
            {
                if (_OP == value)
                    return;

                _OP = value;
                OnChange(nameof(OP));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="PV" />
        /// </summary>
        public string PV
        {
            get { return _PV; }
            set
            {
                if (_PV == value)
                    return;

                _PV = value;
                OnChange(nameof(PV));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="AL" />
        /// </summary>
        public string AL
        {
            get { return _AL; }
            set
            {
                if (_AL == value)
                    return;

                _AL = value;
                OnChange(nameof(AL));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="LL" />
        /// </summary>
        public string LL
        {
            get { return _LL; }
            set
            {
                if (_LL == value)
                    return;

                _LL = value;
                OnChange(nameof(LL));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="L" />
        /// </summary>
        public string L
        {
            get { return _L; }
            set
            {
                if (_L == value)
                    return;

                _L = value;
                OnChange(nameof(L));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="H" />
        /// </summary>
        public string H
        {
            get { return _H; }
            set
            {
                if (_H == value)
                    return;

                _H = value;
                // The guard means that only a real change of text reaches OnChange.
                OnChange(nameof(H));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="HH" />
        /// </summary>
        public string HH
        {
            get { return _HH; }
            set
            {
                if (_HH == value)
                    return;

                _HH = value;
                OnChange(nameof(HH));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="K" />
        /// </summary>
        public string K
        {
            get { return _K; }
            set
            {
                if (_K == value)
                    return;

                _K = value;
                OnChange(nameof(K));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="Ti" />
        /// </summary>
        public string Ti
        {
            get { return _Ti; }
            set
            {
                if (_Ti == value)
                    return;

                _Ti = value;
                OnChange(nameof(Ti));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="Td" />
        /// </summary>
        public string Td
        {
            get { return _Td; }
            set
            {
                if (_Td == value)
                    return;

                _Td = value;
                OnChange(nameof(Td));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="mode" />
        /// </summary>
        public string mode
        {
            // The lowercase property name is kept as it stands; XmlSerializer uses it as the
            // element name by default, so renaming it would stop older files from filling this
            // value.
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;

                _mode = value;
                OnChange(nameof(mode));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="LAS" />
        /// </summary>
        public string LAS
        {
            // The four alarm-related strings from here down repeat the same pattern, with defaults
            // equal to their names.
            get { return _LAS; }
            set
            {
                if (_LAS == value)
                    return;

                _LAS = value;
                OnChange(nameof(LAS));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="LLAS" />
        /// </summary>
        public string LLAS
        {
            get { return _LLAS; }
            set
            {
                if (_LLAS == value)
                    return;

                _LLAS = value;
                OnChange(nameof(LLAS));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="HAS" />
        /// </summary>
        public string HAS
        {
            get { return _HAS; }
            set
            {
                if (_HAS == value)
                    return;

                _HAS = value;
                OnChange(nameof(HAS));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="HHAS" />
        /// </summary>
        public string HHAS
        {
            get { return _HHAS; }
            set
            {
                if (_HHAS == value)
                    return;

                _HHAS = value;
                // This is the last property set by the constructor; its notification comes after
                // all the others.
                OnChange(nameof(HHAS));
            }
        }
        #endregion
    }
}
