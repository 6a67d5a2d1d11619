/*
 * Hosts the export preview and settings, with a CustomSettingsContent dependency property, null by
 * default, for extra content. The constructor measures and arranges the control at 250 x 100, so
 * it has a layout even if never shown, as when Export creates one only to render a bitmap.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base.UI.GraphViewer
{
    public partial class ExportView : UserControl
    {
        public ExportView()
        {
            InitializeComponent();
            ensureSizeForCaseNeverShown();
        }

        private void ensureSizeForCaseNeverShown()
        {
            Size argument = new Size(250, 100);
            this.Measure(argument);
            this.Arrange(new Rect(argument));
        }

        public object CustomSettingsContent
        {
            get { return GetValue(CustomSettingsContentProperty); }
            set { SetValue(CustomSettingsContentProperty, value); }
        }
        public static readonly DependencyProperty CustomSettingsContentProperty =
            DependencyProperty.Register(nameof(CustomSettingsContent), typeof(object), typeof(ExportView), new PropertyMetadata(null));
    }
}
