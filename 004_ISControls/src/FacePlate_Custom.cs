/*
 * Holds a faceplate's raw XML content for a canvas control and raises change notification through
 * OnChange from Base when that content differs. Deserialize copies a node's inner XML into
 * FacePlateContent, while Serialize throws unless a subclass overrides it. Clone goes through the
 * virtual CreateInstance so that subclasses return their own type. Only the parent is passed, so
 * the clone starts with no content.
 */
using IS.Core;
using IS.Helper;
using System;

namespace IS.Controls
{
    public class FacePlate_Custom : Base, IISSerializable
    {
        private IISCanvasControl _Parent;
        private string _facePlateContent;

        public FacePlate_Custom(IISCanvasControl parent)
        {
            Parent = parent;
        }

        public IISCanvasControl Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }
        public string FacePlateContent
        {
            get { return _facePlateContent; }
            set
            {
                if (_facePlateContent == value) return;
                _facePlateContent = value; OnChange("FacePlateContent");
            }
        }

        protected virtual FacePlate_Custom CreateInstance(IISCanvasControl parent)
        { return new FacePlate_Custom(parent); }
        public FacePlate_Custom Clone(IISCanvasControl parent)
        { return this.CreateInstance(parent); }

        /// <summary>
        /// Returns null for a null or empty name, or when the parent's canvas is not an
        /// ISProjectCanvas; otherwise the project resolves the tag.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Parent.__Canvas is ISProjectCanvas))
                return null;
            else
                return (Parent.__Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        #region IISSerializable

        public virtual void Serialize(System.Text.StringBuilder sb)
        { throw new Exception("Override me!"); }
        public virtual void Deserialize(System.Xml.XmlNode node)
        {
            FacePlateContent = node.InnerXml;
        }

        #endregion

    }
}
