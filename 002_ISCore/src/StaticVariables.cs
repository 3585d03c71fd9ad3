/*
 * Collection of StaticVariable items: both add methods create empty ones, and Deserialize builds
 * one per XML child node.
 */
using System.Windows;
using System.Xml;

namespace IS.Core
{
    public class StaticVariables : Variables
    {
        public override void AddNew()
        {
            AddNew(new StaticVariable());
        }

        /// <summary>
        /// Unlike AddNew, returns the instance it added.
        /// </summary>
        public StaticVariable AddNewStaticVariable()
        {
            var v = new StaticVariable();
            AddNew(v);
            return v;
        }

        public override void Deserialize(XmlNode node)
        {
            foreach (XmlNode item in node.ChildNodes)
            {
                AddNew(new StaticVariable(item));
            }
        }
    }
}
