/*
 * Holds three lists for a validation dialog as dependency properties so the window's bindings can
 * display them: tags, canvas shapes, and tags from a low/high-limit check. Each property is null
 * until a caller assigns a list. Bindings update when a new list is assigned, but adding to or
 * removing from an assigned List<T> raises no notification, so each list must be complete before
 * it is assigned.
 */
using IS.Controls;
using IS.Core;
using System.Collections.Generic;
using System.Windows;

namespace IS.Editor
{
    public partial class ISEditorValidationWindow : GlassWindow
    {
        public static readonly DependencyProperty OrphanTagsProperty =
           DependencyProperty.Register("OrphanTags", typeof(List<Tag>), typeof(ISEditorValidationWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty OrphanControlsProperty =
           DependencyProperty.Register("OrphanControls", typeof(List<IISCanvasShape>), typeof(ISEditorValidationWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty LowHighLimitTagsProperty =
           DependencyProperty.Register("LowHighLimitTags", typeof(List<Tag>), typeof(ISEditorValidationWindow), new UIPropertyMetadata(null));

        public List<Tag> OrphanTags
        {
            get { return (List<Tag>)GetValue(OrphanTagsProperty); }
            set { SetValue(OrphanTagsProperty, value); }
        }

        public List<IISCanvasShape> OrphanControls
        {
            get { return (List<IISCanvasShape>)GetValue(OrphanControlsProperty); }
            set { SetValue(OrphanControlsProperty, value); }
        }

        public List<Tag> LowHighLimitTags
        {
            get { return (List<Tag>)GetValue(LowHighLimitTagsProperty); }
            set { SetValue(LowHighLimitTagsProperty, value); }
        }

        public ISEditorValidationWindow()
        {
            InitializeComponent();

            // set default window help id in here
            SetValue(AOTHelpProvider.HelpIdProperty, "18");
        }
    }
}
