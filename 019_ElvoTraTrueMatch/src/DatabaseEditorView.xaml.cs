/*
 * Code-behind that tells the DataContext view model whenever the control becomes visible, either
 * at construction time or through IsVisibleChanged. If the DataContext is not a DatabaseEditorVM,
 * nothing is sent.
 */
using System.Windows.Controls;
using System.Windows;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for DatabaseEditorView.xaml
    /// </summary>
    public partial class DatabaseEditorView : UserControl
    {
        public DatabaseEditorView()
        {
            InitializeComponent();
            this.IsVisibleChanged += DatabaseView_IsVisibleChanged;
            if (this.IsVisible)
            {
                sendViewIsVisible();
            }
        }

        private void DatabaseView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Deferred through the dispatcher, so the notification runs after the current
                // visibility change has been handled.
                this.Dispatcher.BeginInvoke(new System.Action(() => { sendViewIsVisible(); }));
            }
        }

        private void sendViewIsVisible()
        {
            var vm = this.DataContext as DatabaseEditorVM;
            if (vm != null)
            {
                vm.SendViewIsVisible();
            }
        }
    }
}
