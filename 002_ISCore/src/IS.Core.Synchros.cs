/*
 * Collects Synchro entries, subscribes to each one as it is added, and removes entries flagged for
 * deletion. Serialize and Deserialize write and read one Synchro element per entry, in collection
 * order and document order.
 */
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;
using IS.Helper;

namespace IS.Core
{
    public class Synchros : ThreadSafeCollection<Synchro>
    {
        #region Methods
        public virtual Synchro CreateNewSynchro()
        {
            return new Synchro();
        }

        public Synchro AddNew()
        {
            var synchro = CreateNewSynchro();
            AddNew(synchro);
            return synchro;
        }

        public Synchro AddNew(XmlNode child)
        {
            var synchro = CreateNewSynchro();
            synchro.Deserialize(child);
            AddNew(synchro);
            return synchro;
        }

        /// <summary>
        /// Both public AddNew overloads go through here, so each entry's PropertyChanged is hooked
        /// before it joins the collection.
        /// </summary>
        private void AddNew(Synchro s)
        {
            s.PropertyChanged += synchro_PropertyChanged;
            Add(s);
        }
        protected virtual void synchro_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Synchro))
            {
                return;
            }
            // Any Delete change sweeps the whole collection and removes every entry whose Delete
            // is true. Iterating a ToList copy keeps Remove from altering the sequence being
            // walked.
            if (e.PropertyName == "Delete")
            {
                var synchros = this.ToList();
                foreach (var s in synchros)
                {
                    if (s.Delete)
                    {
                        Remove(s);
                    }
                }
            }
        }

        public void Serialize(StringBuilder sb)
        {
            foreach (var synchro in this)
            {
                synchro.Serialize(sb);
            }
        }

        public void Deserialize(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                AddNew(child);
            }
        }

        #endregion

    }
}
