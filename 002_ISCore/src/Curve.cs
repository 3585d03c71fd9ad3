/*
 * Defines the base for project-owned graphic curves and the collection that holds them. A Curve
 * carries an ID, name, background brush, graphic type and a Delete flag, and each setter raises a
 * change notification only when the value actually changes. Serialize and Deserialize throw unless
 * a subclass overrides them. Curves subscribes to each curve added through AddNew and removes the
 * curve when its Delete property changes, so setting Delete makes a curve leave its collection.
 * GetNewName produces names that do not collide with curves already in a collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Text;

using IS.Helper;

namespace IS.Core
{
    public class Curve : IS.Helper.Base, IISSerializable
    {
        /// <summary>
        /// The default name is replaced by subclasses right after this runs, through GetNewName.
        /// </summary>
        public Curve(Project project)
        {
            this.Project = project;
            ID = Guid.NewGuid();
            Name = "New Curve";
            Type = IS.Core.GraphicTypes.Type2;
        }

        public Project Project { get; set; }

        private Guid _ID;
        public Guid ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value) return;
                _ID = value; OnChange("ID");
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { if (_Name == value) return; _Name = value; OnChange("Name"); }
        }

        /// <summary>
        /// Raises no notification; subclasses fill it with the raw Background attribute text during
        /// Deserialize.
        /// </summary>
        public string BackgroundString { get; set; }

        private System.Windows.Media.Brush _Background;
        public System.Windows.Media.Brush Background
        {
            get { return _Background; }
            set { if (_Background == value) return; _Background = value; OnChange("Background"); }
        }

        private GraphicTypes _Type;
        public GraphicTypes Type
        {
            get { return _Type; }
            set { if (_Type == value) return; _Type = value; OnChange("Type"); }
        }

        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
            // A change to Delete raises "Delete", which Curves handles by removing this curve.
            set { if (_Delete == value) return; _Delete = value; OnChange("Delete"); }
        }

        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("This method should be overriden!");
        }

        public virtual void Deserialize(XmlNode node)
        {
            throw new Exception("This method should be overriden!");
        }

        /// <summary>
        /// Counting starts at curves.Count and goes up until no curve has the name. Example: two
        /// curves, one already named "New Map 2", with prefix "New Map": "New Map 2" is taken, so
        /// the result is "New Map 3".
        /// </summary>
        internal string GetNewName(string prefix, Curves curves)
        {
            int i = curves.Count;
            string name;

            while (true)
            {
                name = string.Format("{0} {1}", prefix, i);
                // The comparison is exact and case-sensitive.
                if (!curves.Any((c) => c.Name == name)) break;
                i++;
            }

            return name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
    public class Curves : ThreadSafeCollection<Curve>, IISSerializable
    {
        public Curves(Project project)
        {
            this.Project = project;
        }

        public virtual void AddNew()
        {
            this.AddNew(new Curve(this.Project));
        }

        /// <summary>
        /// A null sequence is a no-op. Each item goes through AddNew so that its Delete handler is
        /// attached.
        /// </summary>
        public void AddRange(IEnumerable<Curve> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    AddNew(item);
                }
            }
        }

        internal Project Project { get; set; }

        /// <summary>
        /// The handler is attached before the curve is added. A curve added by a plain Add call
        /// gets no handler, so setting its Delete flag would not remove it.
        /// </summary>
        protected void AddNew(Curve curve)
        {
            curve.PropertyChanged += new PropertyChangedEventHandler(curve_PropertyChanged);
            this.Add(curve);
        }

        private void curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var p = sender as Curve;

            if (p == null) return;

            // Only the "Delete" notification acts. Every other property change is ignored.
            if (e.PropertyName == "Delete")
            {
                Remove(p);
            }
        }

        public Curve GetCurve(string curve)
        {
            if (string.IsNullOrEmpty(curve)) return null;

            try
            {
                // The Guid is parsed inside the lambda, once per element. A malformed string
                // throws FormatException, which is caught and turned into null. On an empty
                // collection no parsing happens and the result is null as well.
                return this.Where(t => t.ID == new Guid(curve)).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each curve appends its own element in enumeration order, so the subclass overrides
        /// decide the XML.
        /// </summary>
        public void Serialize(StringBuilder sb)
        {
            using (var enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    item.Serialize(sb);
                }
            }
        }

        public virtual void Deserialize(XmlNode node)
        {
            throw new Exception("This method should be overriden!");
        }
    }
}
