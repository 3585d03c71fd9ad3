/*
 * Ribbon toggle button that swaps its Caption and LargeImage between a checked and an unchecked
 * header and image each time it is checked or unchecked. It can follow a MenuContainer. When that
 * object reports a change to CurrentToggleValue, the value is copied to IsChecked, which raises
 * Checked or Unchecked and so updates the caption and image.
 */
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.Ribbon;
using IS.Core;
using IS.Helper;


namespace IS.Controls
{
    public class AOTRibbonToggleButton : ToggleButtonTool
    {
        public static readonly DependencyProperty Unchecked_HeaderProperty = DependencyProperty.Register("Unchecked_Header",
                           typeof(string), typeof(AOTRibbonToggleButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty Unchecked_ImageProperty = DependencyProperty.Register("Unchecked_Image",
                           typeof(ImageSource), typeof(AOTRibbonToggleButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty Checked_HeaderProperty = DependencyProperty.Register("Checked_Header",
                           typeof(string), typeof(AOTRibbonToggleButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty Checked_ImageProperty = DependencyProperty.Register("Checked_Image",
                           typeof(ImageSource), typeof(AOTRibbonToggleButton), new UIPropertyMetadata(null));

        private MenuContainer _MenuContainer = null;
        public AOTRibbonToggleButton()
        {
            // Both events go to one handler, because ChangeState reads IsChecked itself to pick
            // the header and image.
            this.Checked += new RoutedEventHandler(AOTSRibbonToggleButton_Checked);
            this.Unchecked += new RoutedEventHandler(AOTSRibbonToggleButton_Checked);
        }

        public MenuContainer MenuContainer
        {
            get
            {
                return _MenuContainer;
            }
            // Assigning the same container again returns early, so the handler is not subscribed
            // twice; the handler is attached to each new non-null container.
            set
            {
                if (_MenuContainer == value)
                {
                    return;
                }
                _MenuContainer = value;
                if (value != null)
                {
                    value.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(value_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Only CurrentToggleValue is acted on. Setting IsChecked to the value it already has
        /// raises no Checked or Unchecked event, so the caption is not reapplied in that case.
        /// </summary>
        void value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentToggleValue")
            {
                this.IsChecked = MenuContainer.CurrentToggleValue;
            }
        }

        public string Unchecked_Header
        {
            get
            {
                return (string)GetValue(Unchecked_HeaderProperty);

            }
            set
            {
                SetValue(Unchecked_HeaderProperty, value);
            }
        }

        public ImageSource Unchecked_Image
        {
            get
            {
                return (ImageSource)GetValue(Unchecked_ImageProperty);

            }
            set
            {
                SetValue(Unchecked_ImageProperty, value);
            }
        }

        public string Checked_Header
        {
            get
            {
                return (string)GetValue(Checked_HeaderProperty);

            }
            set
            {
                SetValue(Checked_HeaderProperty, value);
            }
        }

        public ImageSource Checked_Image
        {
            get
            {
                return (ImageSource)GetValue(Checked_ImageProperty);

            }
            set
            {
                SetValue(Checked_ImageProperty, value);
            }
        }

        /// <summary>
        /// A null IsChecked (indeterminate) counts as unchecked. The caption and image are replaced
        /// only when this runs, so before the first Checked or Unchecked event they keep whatever
        /// was set directly.
        /// </summary>
        public void ChangeState()
        {
            if (IsChecked ?? false)
            {
                Caption = Checked_Header;
                LargeImage = Checked_Image;
            }
            else
            {
                Caption = Unchecked_Header;
                LargeImage = Unchecked_Image;
            }
        }

        void AOTSRibbonToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ChangeState();
        }
    }
}
