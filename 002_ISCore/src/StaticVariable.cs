/*
 * Holds a named variable whose value is a list of StaticPoints, plus scale, open and state flags
 * that call OnChange when they actually change. The constructor creates an empty point list and
 * subscribes to its CollectionChanged. The Points setter moves that subscription whenever the list
 * is replaced, so edits to the current list raise "Points" and "PointsString". Serialize and
 * Deserialize write and read XML holding the ID, the escaped name and the points only.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

namespace IS.Core
{
    [XmlInclude(typeof(StaticPoints))]
    public class StaticVariable : Variable
    {
        public StaticVariable()
        {
            _Points = new StaticPoints();
            PropertyChanged += StaticVariable_PropertyChanged;
            this.Points.CollectionChanged += Points_CollectionChanged;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the point list and its handler exist
        /// before Deserialize adds points.
        /// </summary>
        public StaticVariable(XmlNode node)
            : this()
        {
            this.Deserialize(node);
        }

        StaticPoints _Points;
        public StaticPoints Points
        {
            get { return _Points; }
            set
            {
                // Comparison is by reference; assigning the same collection raises nothing.
                if (_Points == value) return;
                // Assigning a new collection moves the CollectionChanged handler to it, so later
                // edits to the new list raise Points and PointsString notifications.
                if (_Points != null) _Points.CollectionChanged -= Points_CollectionChanged;
                _Points = value;
                if (_Points != null) _Points.CollectionChanged += Points_CollectionChanged;
                OnChange("Points");
                OnChange("PointsString");
            }
        }

        /// <summary>
        /// The properties below share one pattern: an equal value returns early, so OnChange fires
        /// only on a real change.
        /// </summary>
        private double _MinScale;
        public double MinScale
        {
            get { return _MinScale; }
            set
            {
                if (_MinScale == value) return;
                _MinScale = value;
                OnChange("MinScale");
            }
        }

        private double _MaxScale;
        public double MaxScale
        {
            get { return _MaxScale; }
            set
            {
                if (_MaxScale == value) return;
                _MaxScale = value;
                OnChange("MaxScale");
            }
        }

        private bool _Open;
        public bool Open 
        {
            get { return _Open; }
            set
            {
                if (_Open == value) return;
                _Open = value;
                OnChange("Open");
            }
        }

        /// <summary>
        /// Built on each read from the current points with no backing field, so "PointsString" is
        /// raised by hand wherever the point list changes.
        /// </summary>
        public string PointsString
        {
            get
            {
                if (this.Points == null || this.Points.Count == 0)
                    return string.Empty;
                var sb = new StringBuilder();
                // The text opens with a line break and wraps the ID-less point XML in Points tags;
                // with no points or a null list the result is an empty string instead.
                sb.AppendLine().Append("<Points>").AppendLine();
                this.Points.SerializeWithOutID(sb);
                sb.Append("</Points>");
                return sb.ToString();
            }
        }

        private bool _HasError;

        public bool HasError
        {
            get { return _HasError; }
            set
            {
                if (_HasError == value) return;
                _HasError = value;
                OnChange("HasError");
            }
        }

        private bool _IsEnabled;

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value) return;
                _IsEnabled = value;
                OnChange("IsEnabled");
            }
        }

        private bool _YAxisIsEnabled;

        public bool YAxisIsEnabled
        {
            get { return _YAxisIsEnabled; }
            set
            {
                if (_YAxisIsEnabled == value) return;
                _YAxisIsEnabled = value;
                OnChange("YAxisIsEnabled");
            }
        }

        /// <summary>
        /// These two are plain auto-properties and raise no change notification.
        /// </summary>
        public bool IsReadScale { get; set; }
        public bool IsReadLastSetting { get; set; }
        /// <summary>
        /// Replaces the list instead of emptying it, so the setter re-subscribes and raises both
        /// notifications; scale and flag values are left as they are.
        /// </summary>
        public void Clear()
        {
            this.Name = string.Empty;
            this.Points = new StaticPoints();
        }

        void StaticVariable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Every CollectionChanged from the current list raises both names, since PointsString is
        /// derived from Points.
        /// </summary>
        void Points_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnChange("Points");
            OnChange("PointsString");
        }

        public override void Serialize(StringBuilder sb)
        {
            // The name goes through ChangeSpecialCharacters with true here, and Deserialize
            // reverses it by calling the same helper with false.
            sb.AppendLine(string.Format("<StaticVariable ID=\"{0}\" Name=\"{1}\" >", ID, Helper.Injection.ChangeSpecialCharacters(Name, true)));

            sb.AppendLine("<Points>");
            this.Points.Serialize(sb);
            sb.AppendLine("</Points>");

            sb.AppendLine("</StaticVariable>");


        }

        public override void Deserialize(XmlNode node)
        {
            // A missing ID or Name attribute keeps the current value; an ID that is not a valid
            // Guid makes the Guid constructor throw.
            var attribute = node.Attributes.GetNamedItem("ID");
            if (attribute != null)
            {
                ID = new Guid(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("Name");
            if (attribute != null)
            {
                Name = Helper.Injection.ChangeSpecialCharacters(attribute.Value, false);
            }

            // Only the first child node is read as the points container, matching the single
            // Points element Serialize writes; its points are appended to the existing list
            // without clearing it.
            if (node.ChildNodes.Count > 0)
            {
                this.Points.Deserialize(node.ChildNodes[0]);
            }
        }

        public void BeReplaced(object variableObj)
        {
            // Anything that is not a StaticVariable is ignored.
            var variable = variableObj as StaticVariable;
            if (variable == null) return;

            Name = variable.Name;
            // The other variable's collection object is taken over, not copied, so both variables
            // then share one list and edits through either raise notifications on both.
            this.Points = variable.Points;
        }


    }
}
