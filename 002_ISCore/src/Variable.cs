/*
 * Defines the base for named variables and a thread-safe collection of them. A Variable has a GUID
 * ID, a name and a Delete flag, and it raises notifications only on real changes; Serialize and
 * Deserialize throw unless overridden. Variables attaches a PropertyChanged handler to each item
 * added through AddNew and removes the item when its Delete flag changes. GetVariable finds an
 * item by GUID text and returns null for empty, malformed or unmatched input.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;

namespace IS.Core
{
    public class Variable : IS.Helper.Base, IISSerializable
    {
        public Variable()
        {
            ID = Guid.NewGuid();
        }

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

        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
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

        public override string ToString()
        {
            return this.Name;
        }
    }
    public class Variables : IS.Helper.ThreadSafeCollection<Variable>, IISSerializable
    {
        public Variables()
        {

        }

        /// <summary>
        /// Adds a plain Variable, whose Serialize throws. Subclasses override this to add concrete
        /// types.
        /// </summary>
        public virtual void AddNew()
        {
            this.AddNew(new Variable());
        }

        /// <summary>
        /// The handler is attached before adding. Items added by a plain Add call are not removed
        /// when their Delete flag changes.
        /// </summary>
        protected void AddNew(Variable variable)
        {
            variable.PropertyChanged += new PropertyChangedEventHandler(variable_PropertyChanged);
            this.Add(variable);
        }

        private void variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var p = sender as Variable;

            if (p == null) return;

            if (e.PropertyName == "Delete")
            {
                Remove(p);
            }
        }

        public Variable GetVariable(string variable)
        {
            if (string.IsNullOrEmpty(variable)) return null;

            try
            {
                // The Guid is parsed once per element. A FormatException from malformed text is
                // caught, and an empty collection returns null without parsing.
                return this.Where(t => t.ID == new Guid(variable)).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each item appends its own XML in enumeration order. A base Variable in the collection
        /// would throw here.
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
