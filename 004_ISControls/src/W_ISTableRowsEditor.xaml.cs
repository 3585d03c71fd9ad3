/*
 * Modal dialog for editing table rows, holding the rows and the project tags the row editors
 * choose from. IsCancelled starts true and is cleared only by OK, so callers treat any other close
 * as a cancel. Text is translated when the template is applied.
 */
using IS.Core;
using IS.Helper.Localisation;
using System.Windows;

namespace IS.Controls
{
    public partial class W_ISTableRowsEditor : GlassWindow
    {
        /// <summary>
        /// Defaulting to true makes closing by the title bar count as cancelled.
        /// </summary>
        public static readonly DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(W_ISTableRowsEditor), new UIPropertyMetadata(true));

        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(ISTableRows), typeof(W_ISTableRowsEditor), new UIPropertyMetadata(null));

        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(Tags), typeof(W_ISTableRowsEditor), new UIPropertyMetadata(null));

        public W_ISTableRowsEditor()
        {
            InitializeComponent();
        }

        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        public ISTableRows Rows
        {
            get { return (ISTableRows)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public Tags Tags
        {
            get { return (Tags)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LanguageDescriptor.Translate(this);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// New rows are created by Rows.AddNewRow; with no Rows set, the click does nothing.
        /// </summary>
        private void AddNewRow_Click(object sender, RoutedEventArgs e)
        {
            if (Rows != null)
            {
                Rows.AddNewRow();
            }
        }
    }
}
