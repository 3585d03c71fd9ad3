/*
 * Holds CanvasData objects in a thread-safe collection and subscribes an empty handler to its own
 * CollectionChanged event. Serialize walks every element but appends nothing to the builder, so
 * its output is empty. Deserialize throws NotSupportedException.
 */
using System;
using System.Text;

using IS.Helper;

namespace IS.Core
{
    public class CanvasSet : ThreadSafeCollection<CanvasData>, IISSerializable
    {
        #region Consturctor

        public CanvasSet()
        {
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CanvasSet_CollectionChanged);
        }

        /// <summary>
        /// Has no body, so collection changes cause no work here.
        /// </summary>
        void CanvasSet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion



        #region IISSerializable Members

        public void Deserialize(System.Xml.XmlNode node)
        {
            throw new NotSupportedException();
        }

        public void Serialize(StringBuilder sb)
        {
            using (var enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                }
            }
        }

        #endregion
    }
}
