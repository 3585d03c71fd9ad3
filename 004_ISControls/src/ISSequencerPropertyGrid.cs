/*
 * Property grid for the sequencer that overrides item creation: properties of type Actions or
 * Transitions, or their subclasses, get dedicated items carrying the grid's Tags. Transition items
 * also receive arrays of the enum values used as choices for transition type, logic condition and
 * condition. The item classes raise OnChange from their setters only when a different reference is
 * assigned. A one-way converter that passes Tag values through is declared alongside.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Media.Animation;

namespace IS.Controls
{
    public class ISSequencerPropertyGrid : ISPropertyGrid
    {
        #region Dependency constructor

        /// <summary>
        /// Filled in by Unity property injection; PropertyTableControl calls BuildUp on this grid
        /// right after creating it.
        /// </summary>
        [Unity.Dependency]
        public Unity.IUnityContainer UnityContainer
        {
            get;
            set;
        }

        [Unity.Dependency]
        public Microsoft.Practices.Composite.Events.IEventAggregator EventAggregator
        {
            get;
            set;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Bound one-way from PropertyTableControl.Tags; the value is copied into items only when
        /// they are created, so items made earlier keep the reference they got.
        /// </summary>
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(IS.Core.Tags), typeof(ISSequencerPropertyGrid), new UIPropertyMetadata(null));

        public IS.Core.Tags Tags
        {
            get { return (IS.Core.Tags)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base result is computed first and returned for every other type; for Actions or
        /// Transitions, including subclasses, it is replaced. Example: a property whose type
        /// derives from Transitions gets a transitions item whose TransitionTypes is Enum.GetValues
        /// of TransitionType, an array holding every declared member.
        /// </summary>
        protected override ISPropertyGridItemBase GetPropertyItem(Type type, Guid id)
        {
            ISPropertyGridItemBase _retObject = base.GetPropertyItem(type, id);

            if (type == typeof(IS.Core.Actions) || type.IsSubclassOf(typeof(IS.Core.Actions)))
            {
                _retObject = new ISSequencerPropertyGridItemActions();
                (_retObject as ISSequencerPropertyGridItemActions).Tags = this.Tags;
            }
            else if (type == typeof(IS.Core.Transitions) || type.IsSubclassOf(typeof(IS.Core.Transitions)))
            {
                _retObject = new ISSequencerPropertyGridItemTransitions();
                (_retObject as ISSequencerPropertyGridItemTransitions).Tags = this.Tags;
                (_retObject as ISSequencerPropertyGridItemTransitions).TransitionTypes = Enum.GetValues(typeof(IS.Core.TransitionType));
                (_retObject as ISSequencerPropertyGridItemTransitions).TransitionLogicConditions = Enum.GetValues(typeof(IS.Core.TransitionLogicConditions));
                (_retObject as ISSequencerPropertyGridItemTransitions).TransitionConditions = Enum.GetValues(typeof(IS.Core.TransitionConditions));
            }
            return _retObject;
        }

        #endregion
    }


    /// <summary>
    /// Convert returns the value when it is an IS.Core.Tag and null for anything else; ConvertBack
    /// throws, so only one-way bindings can use it.
    /// </summary>
    public class testConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as IS.Core.Tag;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Grid item for Actions properties exposing the Tags set by the sequencer grid; assigning the
    /// same reference again skips the change notification.
    /// </summary>
    public class ISSequencerPropertyGridItemActions : ISPropertyGridItemBase
    {
        #region Properties

        IS.Core.Tags _Tags;
        public IS.Core.Tags Tags 
        {
            get
            {
                return _Tags;
            }
            set
            {
                if (_Tags == value) { return; }
                _Tags = value;
                OnChange("Tags");
            }
        }

        #endregion
    }

    /// <summary>
    /// Grid item for Transitions properties; besides Tags it holds three enum-value arrays. Each
    /// setter compares by reference, so a fresh Enum.GetValues array with equal content still
    /// raises OnChange.
    /// </summary>
    public class ISSequencerPropertyGridItemTransitions : ISPropertyGridItemBase
    {
        #region Properties

        IS.Core.Tags _Tags;
        public IS.Core.Tags Tags
        {
            get
            {
                return _Tags;
            }
            set
            {
                if (_Tags == value) { return; }
                _Tags = value;
                OnChange("Tags");
            }
        }

        Array _TransitionTypes;
        public Array TransitionTypes
        {
            get
            {
                return _TransitionTypes;
            }
            set
            {
                if (_TransitionTypes == value) { return; }
                _TransitionTypes = value;
                OnChange("TransitionTypes");
            }
        }

        Array _TransitionLogicConditions;
        public Array TransitionLogicConditions
        {
            get
            {
                return _TransitionLogicConditions;
            }
            set
            {
                if (_TransitionLogicConditions == value) { return; }
                _TransitionLogicConditions = value;
                OnChange("TransitionLogicConditions");
            }
        }

        Array _TransitionConditions ;
        public Array TransitionConditions
        {
            get
            {
                return _TransitionConditions;
            }
            set
            {
                if (_TransitionConditions == value) { return; }
                _TransitionConditions = value;
                OnChange("TransitionConditions");
            }
        }

        #endregion
    }
}
