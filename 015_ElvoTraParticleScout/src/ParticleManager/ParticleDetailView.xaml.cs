/*
 * Provides a particle detail control with two layout properties for its XAML, and creates a graph
 * viewer inside each Border wired to the visibility handler the first time that Border becomes
 * visible.
 */
namespace ElvoTra.ParticleScout.ParticleManager {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using ElvoTra.Base.UI.GraphViewer;

    public partial class ParticleDetailView : UserControl {
        public int TopAreaHeight {
            get => (int)GetValue(TopAreaHeightProperty);
            set => SetValue(TopAreaHeightProperty, value);
        }

        public bool HasHorizontalLayout {
            get => (bool)GetValue(HasHorizontalLayoutProperty);
            set => SetValue(HasHorizontalLayoutProperty, value);
        }

        /// <summary>
        /// Defaults to 200; AffectsMeasure makes every change start a new measure pass, so the
        /// layout resizes.
        /// </summary>
        public static readonly DependencyProperty TopAreaHeightProperty =
            DependencyProperty.Register("TopAreaHeight", typeof(int), typeof(ParticleDetailView),
                new FrameworkPropertyMetadata(200, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Starts true, so the horizontal arrangement applies unless set otherwise; changes also
        /// remeasure.
        /// </summary>
        public static readonly DependencyProperty HasHorizontalLayoutProperty =
            DependencyProperty.Register("HasHorizontalLayout", typeof(bool), typeof(ParticleDetailView),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public ParticleDetailView() {
            InitializeComponent();
        }

        /// <summary>
        /// Lazy-loads the GraphViewerView when its Border becomes visible.
        /// The Y axis is always hidden; the X axis is shown only when the Border's Tag is "ShowX".
        /// </summary>
        private void GraphBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The null-child check means a Border gets its graph only once; hiding it later keeps
            // the existing graph.
            if (sender is Border border && (bool)e.NewValue && border.Child == null) {
                bool showX = border.Tag is string tag && tag == "ShowX";

                var graphView = new GraphViewerView();
                graphView.ShowYAxes = false;
                graphView.ShowXAxes = showX;
                // With no Source, this binding resolves against the DataContext inherited from the
                // Border, so the graph shows that object's GraphViewerVM.
                graphView.SetBinding(DataContextProperty, new Binding("GraphViewerVM"));

                border.Child = graphView;
            }
        }
    }
}
