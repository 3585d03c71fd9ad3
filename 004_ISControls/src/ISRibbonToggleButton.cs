/*
 * Ribbon toggle button that switches its label, large image, tooltip title, tooltip description
 * and tooltip image between a checked set and an unchecked set of dependency properties. Both the
 * Checked and Unchecked events run ChangeState, so the display follows IsChecked. An attached
 * MenuContainer can also drive the button: when its CurrentToggleValue changes, the button copies
 * it into IsChecked, which raises the matching event and refreshes the display.
 */
using IS.Core;
using Microsoft.Windows.Controls.Ribbon;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace IS.Controls
{
    public class ISRibbonToggleButton : RibbonToggleButton
    {
        #region Construtor

        public ISRibbonToggleButton()
        {
            // One handler serves both events because ChangeState reads IsChecked itself to choose
            // which set to show.
            this.Checked += ISRibbonToggleButton_Checked;
            this.Unchecked += ISRibbonToggleButton_Checked;
        }

        #endregion

        #region Properties

        IS.Core.MenuContainer _MenuContainer;
        /// <summary>
        /// Assigning the same instance returns early, so its PropertyChanged handler is not
        /// attached twice; a new non-null container gets the handler.
        /// </summary>
        public IS.Core.MenuContainer MenuContainer
        {
            get
            {
                return _MenuContainer;
            }
            set
            {
                if (_MenuContainer == value) { return; }
                _MenuContainer = value;
                if (value != null)
                {
                    value.PropertyChanged += value_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only CurrentToggleValue is mirrored; writing IsChecked raises Checked or Unchecked when
        /// it turns true or false, which then refreshes the display through ChangeState.
        /// </summary>
        void value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentToggleValue")
            {
                this.IsChecked = MenuContainer.CurrentToggleValue;
            }
        }




        /// <summary>
        /// The four Unchecked_ properties feed ChangeState when IsChecked is false or null; each
        /// defaults to null, so an unset one clears its display target.
        /// </summary>
        public static readonly DependencyProperty Unchecked_HeaderProperty = DependencyProperty.Register("Unchecked_Header", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Unchecked_Header
        {
            get { return (string)GetValue(Unchecked_HeaderProperty); }
            set { SetValue(Unchecked_HeaderProperty, value); }
        }

        public static readonly DependencyProperty Unchecked_ToolTipProperty = DependencyProperty.Register("Unchecked_ToolTip", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Unchecked_ToolTip
        {
            get { return (string)GetValue(Unchecked_ToolTipProperty); }
            set { SetValue(Unchecked_ToolTipProperty, value); }
        }

        public static readonly DependencyProperty Unchecked_ToolTipDescriptionProperty = DependencyProperty.Register("Unchecked_ToolTipDescription", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Unchecked_ToolTipDescription
        {
            get { return (string)GetValue(Unchecked_ToolTipDescriptionProperty); }
            set { SetValue(Unchecked_ToolTipDescriptionProperty, value); }
        }

        public static readonly DependencyProperty Unchecked_ImageProperty = DependencyProperty.Register("Unchecked_Image", typeof(ImageSource), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public ImageSource Unchecked_Image
        {
            get { return (ImageSource)GetValue(Unchecked_ImageProperty); }
            set { SetValue(Unchecked_ImageProperty, value); }
        }

        /// <summary>
        /// The four Checked_ properties are used only when IsChecked is true.
        /// </summary>
        public static readonly DependencyProperty Checked_HeaderProperty = DependencyProperty.Register("Checked_Header", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Checked_Header
        {
            get { return (string)GetValue(Checked_HeaderProperty); }
            set { SetValue(Checked_HeaderProperty, value); }
        }

        public static readonly DependencyProperty Checked_ToolTipProperty = DependencyProperty.Register("Checked_ToolTip", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Checked_ToolTip
        {
            get { return (string)GetValue(Checked_ToolTipProperty); }
            set { SetValue(Checked_ToolTipProperty, value); }
        }

        public static readonly DependencyProperty Checked_ToolTipDescriptionProperty = DependencyProperty.Register("Checked_ToolTipDescription", typeof(string), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public string Checked_ToolTipDescription
        {
            get { return (string)GetValue(Checked_ToolTipDescriptionProperty); }
            set { SetValue(Checked_ToolTipDescriptionProperty, value); }
        }

        public static readonly DependencyProperty Checked_ImageProperty = DependencyProperty.Register("Checked_Image", typeof(ImageSource), typeof(ISRibbonToggleButton), new UIPropertyMetadata(null));

        public ImageSource Checked_Image
        {
            get { return (ImageSource)GetValue(Checked_ImageProperty); }
            set { SetValue(Checked_ImageProperty, value); }
        }


        #endregion

        #region Methods

        /// <summary>
        /// A null IsChecked counts as unchecked through the ?? false, and the chosen image goes to
        /// both LargeImageSource and ToolTipImageSource. The constructor does not call this, so the
        /// display keeps its direct settings until IsChecked changes or a caller invokes it.
        /// </summary>
        public void ChangeState()
        {
            if (this.IsChecked ?? false)
            {
                this.Label = this.Checked_Header;
                this.LargeImageSource = this.Checked_Image;
                this.ToolTipTitle = this.Checked_ToolTip;
                this.ToolTipDescription = this.Checked_ToolTipDescription;
                this.ToolTipImageSource = this.Checked_Image;
            }
            else
            {
                this.Label = this.Unchecked_Header;
                this.LargeImageSource = this.Unchecked_Image;
                this.ToolTipTitle = this.Unchecked_ToolTip;
                this.ToolTipDescription = this.Unchecked_ToolTipDescription;
                this.ToolTipImageSource = this.Unchecked_Image;
            }

        }

        /// <summary>
        /// The event arguments go unused because the state is read from IsChecked.
        /// </summary>
        void ISRibbonToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ChangeState();
        }

        #endregion
    }
}
