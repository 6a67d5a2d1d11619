/*
 * Code-behind for the combined particle list. It keeps one subscription to the list VM's
 * OnSelectionChangedFromModel in step with DataContext changes and with load and unload. When the
 * model selects exactly one particle, it scrolls that particle into view. It also remembers a
 * separate icon size for the details and thumbnail modes. Switching UseDetails restores the size
 * stored for the new mode into IconSize, and user edits to IconSize are written back to the active
 * mode's slot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager
{
	/// <summary>
	/// Interaction logic for ParticleListCombinedView.xaml
	/// </summary>
	public partial class ParticleListCombinedView : UserControl
	{
        /// <summary>
        /// Defaults to false. Every change calls updateIconSize, so switching mode shows that
        /// mode's remembered size.
        /// </summary>
        public static readonly DependencyProperty UseDetailsProperty = DependencyProperty.Register("UseDetails", typeof(bool), typeof(ParticleListCombinedView), 
            new PropertyMetadata(false, useDetailsChanged));

        /// <summary>
        /// Guards against subscribing twice when both Loaded and DataContextChanged fire for the
        /// same context.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// Per-mode icon sizes. Example: the user sets 80 in details mode, switches to thumbnails
        /// and sees 90, then switches back and sees 80 again.
        /// </summary>
        private int iconSizeDetails = 60;
        private int iconSizeThumbnails = 90;

        public IntParameter IconSize { get; } = new IntParameter("Icon Size", 40, 150, 60);

        public ParticleListCombinedView()
		{
			// These handlers are attached before InitializeComponent, so a DataContext set while
			// the XAML loads is also picked up.
			DataContextChanged += particleListCombinedView_DataContextChanged;
            Unloaded += particleListCombinedView_Unloaded;
            Loaded += particleListCombinedView_Loaded;

			InitializeComponent();

            // Changing from the default false to true triggers useDetailsChanged, which loads
            // iconSizeDetails (60).
            UseDetails = true;

            // This handler is attached after the initial mode is set, so only later edits are
            // stored into a mode slot.
            IconSize.OnParameterChanged += () =>iconSize_OnParameterChanged();
            updateIconSize();
        }

        private void particleListCombinedView_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-subscribes when the view is loaded again with the same DataContext after an
            // unload.
            if (!(DataContext is ParticleListCombinedVM aContext))
                return;

            if (isConnected)
                return;

            aContext.ParticleListVM.OnSelectionChangedFromModel += particleListVM_OnSelectionChangedFromModel;
            isConnected = true;
        }

        private void particleListCombinedView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ParticleListCombinedVM aContext))
                return;

            // Unsubscribes on unload so the VM does not keep calling into a view that is no longer
            // shown.
            aContext.ParticleListVM.OnSelectionChangedFromModel -= particleListVM_OnSelectionChangedFromModel;
            isConnected = false;
        }

        private void particleListCombinedView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                // Any subscription to the old context is removed, and the flag is cleared so the
                // new context can subscribe.
                if (e.OldValue is ParticleListCombinedVM aOldContext) // unregister from possible event
                {
                    aOldContext.ParticleListVM.OnSelectionChangedFromModel -= particleListVM_OnSelectionChangedFromModel;
                    isConnected = false;
                }
            }

            if (e.NewValue != null)
            {
                if (isConnected)
                    return;

                if (e.NewValue is ParticleListCombinedVM aNewContext)
                {
                    aNewContext.ParticleListVM.OnSelectionChangedFromModel += particleListVM_OnSelectionChangedFromModel;
                    isConnected = true;
                }
            }
        }

        void particleListVM_OnSelectionChangedFromModel()
        {
            // This handler is only subscribed to a ParticleListCombinedVM, so the cast holds as
            // long as the DataContext is still that context.
            var aContext = (ParticleListCombinedVM) DataContext;

            // Scroll to the selected Particle (show it in Focus)
            var aSelectedParticle = aContext.ParticleListVM.ParticleVMs.Where(x => x.IsSelected).ToList();
            // Scrolls only for exactly one selected particle. With none or several selected, the
            // scroll position is left as it is.
            if (aSelectedParticle.Count != 1)
                return;
            var aIndexNumber = aContext.ParticleListVM.ParticleVMs.IndexOf(aSelectedParticle[0]);

            if (aIndexNumber == -1)
                return;

            // change Focus
            var aFocusedItem = ParticleDetailView.Items[aIndexNumber];
            ParticleDetailView.ScrollIntoView(aFocusedItem);
        }

        public bool UseDetails
		{
			get => (bool)GetValue(UseDetailsProperty);
			set => SetValue(UseDetailsProperty, value);
		}

		private static void useDetailsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ((ParticleListCombinedView)d).updateIconSize();
        }

        private void iconSize_OnParameterChanged()
        {
            // Stores the user's new size in the slot for the mode currently shown.
            if(UseDetails)
                iconSizeDetails = IconSize.Value;
            else
                iconSizeThumbnails = IconSize.Value;
        }

        private void updateIconSize()
        {
            // Writes the stored size for the active mode through ValueSilent instead of Value.
            if(UseDetails)
                IconSize.ValueSilent = iconSizeDetails;
            else
                IconSize.ValueSilent = iconSizeThumbnails;
        }
    }
}
