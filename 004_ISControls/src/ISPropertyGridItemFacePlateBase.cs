/*
 * Base for face-plate editor items: it wires its own PropertyChanged to a virtual handler and
 * exposes a ButtonClicked flag plus the Tags list the editors use. Subclasses must override the
 * handler, since the constructor subscribes it and the base version throws on any property change.
 */
using System;
using System.ComponentModel;
using IS.Core;

namespace IS.Controls
{
    public class ISPropertyGridItemFacePlateBase : ISPropertyGridItemBase
    {
        public ISPropertyGridItemFacePlateBase()
            : base()
        {
            this.PropertyChanged += new PropertyChangedEventHandler(ISPropertyGridItem_PropertyChanged);
        }

        public Tags Tags { get; set; }

        private bool _ButtonClicked;
        public bool ButtonClicked
        {
            get
            {
                return _ButtonClicked;
            }
            set
            {
                if (_ButtonClicked == value)
                    return;

                _ButtonClicked = value;
                this.OnChange("ButtonClicked");
            }
        }

        //related to the ButtonClicked property
        public virtual void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            throw new Exception("This method should be overriden!");
        }
    }
}
