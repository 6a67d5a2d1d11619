/*
 * Manages a set of page view models shown as tabs, plus at most one unpinned preview page, all
 * held in a NavigationVM that views bind to. Opening, navigating and closing run through
 * Navigation. It asks VMPage instances before closing them, except in ForceCloseVM and Dispose,
 * and it wires each added page's CloseRequestEvent to ForceCloseVM. It reports changes through
 * OnNavigatedTo and OnVMClosed. Selection history lives in lastSelectedVM, because NavigationVM
 * raises OnSelectedVMChanging before each assignment. A preview becomes a normal tab only through
 * pinPreview, and any other navigation first tries to close it.
 */
namespace ElvoTra.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    [Entity(IgnoreAttribute = true)]
    public class Navigation : IDisposable
    {
        /// <summary>
        /// Tab that was selected before the current one, recorded only while it was still in
        /// VMList. removeVM selects it again when the selected tab closes, then clears it.
        /// </summary>
        private object lastSelectedVM = null;
        /// <summary>
        /// Set by AddNewVM while it closes the old preview, so clearing the preview does not
        /// announce the still-selected tab just before the new page is shown.
        /// </summary>
        private bool dontSendOnNavigatedTo = false;

        public NavigationVM VM { get; } = new NavigationVM();

        public Navigation()
        {
            // Runs before SelectedVM takes its new value, so SelectedVM here is the outgoing
            // selection. A preview or an already removed page is not in VMList and yields null.
            VM.OnSelectedVMChanging += () =>
                {
                    if (VM.SelectedVM != null && VM.VMList.Contains(VM.SelectedVM))
                    {
                        this.lastSelectedVM = VM.SelectedVM;
                    }
                    else
                    {
                        this.lastSelectedVM = null;
                    }
                };

            VM.OnSelectedVMChanged += () => this.onSelectedVMChanged();

            // Can-execute delegates read VM state each time they are queried.
            // CloseAllButThisCommand needs at least two tabs, and CloseCommand accepts any
            // parameter; a null one closes nothing.
            VM.PinPreviewCommand = new ActionCommand(() => this.pinPreview(VM.PreviewVM), () => VM.PreviewVM != null);
            VM.CloseCommand = new ActionCommand<object>((aVMPage) => this.tryCloseVMAskUser(aVMPage));
            VM.CloseAllCommand = new ActionCommand(() => this.CloseAllAskUser(), () => VM.VMList.Count > 0);
            VM.CloseAllButThisCommand = new ActionCommand<object>((aVMPage) => this.tryCloseAllButThisAskUser(aVMPage), (_) => VM.VMList != null && VM.VMList.Count > 1);
            VM.CloseSelectedTabCommand = new ActionCommand(() => this.tryCloseVMAskUser(VM.SelectedVM), () => VM.SelectedVM != null);

            // IsEmpty is computed, so list changes must raise its notification here; the PreviewVM
            // setter covers the other half of the condition.
            VM.VMList.CollectionChanged += (o, e) =>
            {
                VM.Changed(nameof(NavigationVM.IsEmpty));
            };
        }

        public event Action OnVMClosed = null;
        public event Action<object> OnNavigatedTo = null;

        /// <summary>
        /// Returns a snapshot with the preview first and then the tabs in list order, keeping only
        /// items of type T, so later navigation does not alter it.
        /// </summary>
        public IEnumerable<T> GetVMs<T>()
        {
            var tmp = new List<object>();
            if (VM.PreviewVM != null)
            { 
                tmp.Add(VM.PreviewVM);
            }

            tmp.AddRange(VM.VMList);
            return tmp.OfType<T>().ToList();
        }

        /// <summary>
        /// With a preview open, the user is first asked to close it; a refusal returns without
        /// adding, subscribing or selecting aNewVM. A VMPage is subscribed so that its own close
        /// request removes it without asking. Preview kind fills the preview slot and leaves VMList
        /// and SelectedVM unchanged; other kinds append aNewVM as a tab and select it.
        /// </summary>
        public void AddNewVM(object aNewVM, NavigationKind aKind = NavigationKind.Open)
        {
            if (VM.PreviewVM != null)
            {
                try
                {
                    // Suppresses the OnNavigatedTo that setPreview(null) would raise for
                    // SelectedVM while the preview is removed; finally restores the flag even if
                    // closing throws.
                    this.dontSendOnNavigatedTo = true;
                    if (!this.tryClosePreviewVMAskUser())
                    {
                        return;
                    }
                }
                finally
                {
                    this.dontSendOnNavigatedTo = false;
                }
            }

            if (aNewVM is VMPage vmPage)
            {
                Logger.LogWithCall("Created new " + nameof(VMPage) + ": " + vmPage.Title);
                vmPage.CloseRequestEvent += this.ForceCloseVM;
            }

            if (aKind == NavigationKind.Preview)
            {
                this.setPreview(aNewVM);
                return;
            }
            else
            {
                VM.VMList.Add(aNewVM);
                VM.SelectedVM = aNewVM;
            }
        }

        /// <summary>
        /// Returns true when aVM ends up visible. The current preview counts as found and is pinned
        /// only for NavigationKind.Open. Any other preview is closed first, and it stays closed
        /// even when aVM is then not found in VMList and false is returned.
        /// </summary>
        public bool NavigateToExistingVM(object aVM, NavigationKind aKind)
        {
            if (aVM == null)
            {
                return false;
            }

            if (VM.PreviewVM == aVM)
            {
                if (aKind == NavigationKind.Open)
                {
                    this.pinPreview(aVM);
                }

                return true;
            }

            if (VM.PreviewVM != null && !this.tryClosePreviewVMAskUser())
            {
                return false;
            }

            var vmToOpen = VM.VMList.SingleOrNull(x => x == aVM);
            if (vmToOpen != null)
            {
                VM.SelectedVM = vmToOpen;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the preview and every tab; items that are not VMPage never count as changed.
        /// </summary>
        public bool HasItemsWithContentChanged()
        {
            if (VM.PreviewVM != null)
            {
                if (VM.PreviewVM is VMPage tmp && tmp.HasContentChanged)
                {
                    return true;
                }
            }

            foreach (var item in VM.VMList)
            {
                if (item is VMPage page && page.HasContentChanged)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// returns the value of the PreviewVM if not null.
        /// Else return SelectedVM. Could be still null though.
        /// </summary>
        public object GetVisibleVMOrNull()
        {
            if (VM.PreviewVM != null)
            {
                return VM.PreviewVM;
            }

            return VM.SelectedVM;
        }

        /// <summary>
        /// Asks the user to save unsaved changes for each Item in VMList plus PreviewVM (if present). Returns true if the user allows to close it else false.
        /// </summary>
        public bool CloseAllAskUser()
        {
            // The copy keeps removal from modifying the collection being iterated. The preview
            // goes first, so the user is asked about it before any tab.
            var aVMsToRemove = new List<object>(VM.VMList);
            if(VM.PreviewVM != null)
            {
                aVMsToRemove.Insert(0, VM.PreviewVM);
            }

            return this.removeVMsAskUser(aVMsToRemove);
        }

        /// <summary>
        /// Removes aVM without asking, then raises OnVMClosed. Each VMPage added through AddNewVM
        /// calls this through its CloseRequestEvent.
        /// </summary>
        public void ForceCloseVM(object aVM)
        {
            this.removeVM(aVM);
            this.OnVMClosed?.Invoke();
        }

        /// <summary>
        /// Runs after each SelectedVM change. If the new selection equals the preview, including
        /// when both are null, the preview slot is cleared, which announces the selected page again
        /// unless that is suppressed.
        /// </summary>
        private void onSelectedVMChanged()
        {
            if (VM.SelectedVM is VMPage vmPage)
            {
                this.OnNavigatedTo?.Invoke(vmPage);
            }

            if(VM.PreviewVM == VM.SelectedVM)
            {
                this.setPreview(null);
            }
        }

        /// <summary>
        /// A non-null VMPage preview is announced through OnNavigatedTo. Clearing the preview
        /// announces the selected tab instead, since it becomes visible again, unless
        /// dontSendOnNavigatedTo is set.
        /// </summary>
        private void setPreview(object aPreviewVM)
        {
            VM.PreviewVM = aPreviewVM;
            if (VM.PreviewVM != null)
            {
                if (VM.PreviewVM is VMPage vmPage)
                {
                    this.OnNavigatedTo?.Invoke(vmPage);
                }
            }
            else if (!this.dontSendOnNavigatedTo)
            {
                if (VM.SelectedVM is VMPage)
                {
                    this.OnNavigatedTo?.Invoke(VM.SelectedVM as VMPage);
                }
            }
        }

        private bool tryClosePreviewVMAskUser()
        {
            return this.tryCloseVMAskUser(VM.PreviewVM);
        }

        /// <summary>
        /// A null VM counts as closed, and objects that are not VMPage close without asking.
        /// OnVMClosed is raised only when the item was actually removed.
        /// </summary>
        private bool tryCloseVMAskUser(object aVM)
        {
            if (aVM == null)
            {
                return true;
            }

            bool allowClose = !(aVM is VMPage vmPage) || vmPage.TryCloseAskUser();
            if (allowClose)
            {
                this.removeVM(aVM);
                this.OnVMClosed?.Invoke();
            }

            return allowClose;
        }

        private void removeVM(object vm)
        {
            // A removed item must never be restored as the selection later.
            if (this.lastSelectedVM == vm)
            {
                this.lastSelectedVM = null;
            }

            if (vm is VMPage vmPage)
            {
                Logger.LogWithCall("Closing " + nameof(VMPage) + ": " + vmPage.Title);
                vmPage.CloseRequestEvent -= this.ForceCloseVM;
            }

            // The selection moves away before the item leaves VMList. Example: with tabs A and B,
            // A is selected and then B, so lastSelectedVM is A. Closing B selects A, the changing
            // handler records B, and the next line clears it before B is removed.
            if (this.lastSelectedVM != null && vm == VM.SelectedVM)
            {
                VM.SelectedVM = this.lastSelectedVM;
                this.lastSelectedVM = null;
            }

            VM.VMList.Remove(vm);

            // Clearing the preview through setPreview announces the selected tab again.
            if (VM.PreviewVM == vm)
            {
                this.setPreview(null);
            }

            (vm as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Only VMList items other than aVMNotToRemove are offered for closing, so the preview is
        /// left as it is. aVMNotToRemove is selected afterwards even if a refusal stopped the loop.
        /// A null argument closes nothing and returns false.
        /// </summary>
        private bool tryCloseAllButThisAskUser(object aVMNotToRemove)
        {
            if(aVMNotToRemove == null)
            {
                return false;
            }

            var aVMsToRemove = new List<object>(VM.VMList);
            aVMsToRemove.Remove(aVMNotToRemove);

            bool res = this.removeVMsAskUser(aVMsToRemove);

            VM.SelectedVM = aVMNotToRemove;
            return res;
        }

        /// <summary>
        /// Works through the items in order and stops at the first VMPage whose TryCloseAskUser
        /// refuses, leaving that item and all later ones open; it then returns false. OnVMClosed is
        /// raised once, after the loop, if at least one item was removed.
        /// </summary>
        private bool removeVMsAskUser(IEnumerable<object> aVMsToRemove)
        {
            bool allowedToRemoveOne = false;
            bool removedOne = false;
            foreach (var item in aVMsToRemove)
            {
                // Tabs are selected before asking, so the page being asked about is the visible
                // one. The preview is not in VMList and is already the visible page.
                if (item != VM.PreviewVM)
                {
                    VM.SelectedVM = item;
                }
                if (item is VMPage vmPage && !vmPage.TryCloseAskUser())
                {
                    allowedToRemoveOne = true;
                    break;
                }

                // Clearing the selection first keeps removeVM from restoring an earlier tab for
                // each item. The changing handler records the item in lastSelectedVM, and removeVM
                // then clears it.
                VM.SelectedVM = null;
                this.removeVM(item);
                removedOne = true;
            }

            if (removedOne)
            {
                this.OnVMClosed?.Invoke();
            }

            return !allowedToRemoveOne;
        }

        /// <summary>
        /// Sets PreviewVM directly rather than through setPreview, so no extra OnNavigatedTo fires
        /// for the tab beneath; the page is announced when it becomes SelectedVM.
        /// </summary>
        private void pinPreview(object aPreviewVM)
        {
            if (aPreviewVM is VMPage vmPage)
            {
                Logger.LogWithCall("Pinning " + nameof(VMPage) + ": " + vmPage.Title);
            }

            // The empty Invoke at Render priority makes the UI thread process queued work of that
            // priority and higher, such as binding updates for the cleared preview, before the
            // page is added as a tab. It needs Application.Current to be set.
            VM.PreviewVM = null;
            // Event that VM gets changed notices these changes and sets the active tab correctly
            Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            VM.VMList.Add(aPreviewVM);
            VM.SelectedVM = aPreviewVM;
        }

        /// <summary>
        /// Removes the preview and every tab without asking any page and without raising
        /// OnVMClosed, disposing each removed IDisposable. The tabs are copied first because
        /// removeVM changes VMList.
        /// </summary>
        public void Dispose()
        {
            if (VM.PreviewVM != null)
            {
                this.removeVM(VM.PreviewVM);
            }

            var toRemove = new List<object>();
            VM.VMList.ForEach(x => toRemove.Add(x));

            foreach (var vm in toRemove)
            {
                this.removeVM(vm);
            }
        }
    }

    /// <summary>
    /// Bindable state behind Navigation: the tab list, the selected tab and the preview slot.
    /// SelectedVM and PreviewVM compare by reference and notify only on a real change.
    /// </summary>
    public class NavigationVM : VMBase
    {
        private object selectedVM;
        private object previewVM;
        private ObservableCollection<object> vmList = new ObservableCollection<object>();
        public ObservableCollection<object> VMList 
        { 
            get 
            { 
                return vmList;
            }
            set
            {
                if (this.vmList != value)
                {
                    this.vmList = value;
                    this.PropChanged(nameof(VMList));
                }
            }
        }

        public event Action OnSelectedVMChanging = null;
        public event Action OnSelectedVMChanged = null;

        public object SelectedVM
        {
            get
            {
                return this.selectedVM;
            }
            set
            {
                // OnSelectedVMChanging fires while the old value is still stored and
                // OnSelectedVMChanged after the new one, so handlers can see both sides.
                if (this.selectedVM != value)
                {
                    this.OnSelectedVMChanging?.Invoke();
                    this.selectedVM = value;
                    this.PropChanged(nameof(SelectedVM));
                    this.OnSelectedVMChanged?.Invoke();
                }
            }
        }

        public object PreviewVM 
        { 
            get 
            { 
                return previewVM; 
            } 
            set 
            { 
                if(previewVM != value)
                {
                    previewVM = value;
                    this.PropChanged(nameof(PreviewVM));
                    this.Changed(nameof(IsEmpty));
                }
            }
        }

        /// <summary>
        /// True only with no tabs and no preview.
        /// </summary>
        public bool IsEmpty => VMList.Count == 0 && PreviewVM == null;

        [Entity(IgnoreAttribute = true)]
        public ActionCommand PinPreviewCommand { get; set; }
        [Entity(IgnoreAttribute = true)]
        public ActionCommand<object> CloseCommand { get; set; }
        [Entity(IgnoreAttribute = true)]
        public ActionCommand CloseAllCommand { get; set; }

        [Entity(IgnoreAttribute = true)]
        public ActionCommand<object> CloseAllButThisCommand { get; set; }
        [Entity(IgnoreAttribute = true)]
        public ActionCommand CloseSelectedTabCommand { get; set; }

        public NavigationVM()
        { }
    }

    /// <summary>
    /// Fills VMList with five pages with short and long titles. No Navigation is attached, so its
    /// commands stay unset.
    /// </summary>
    public class DummyNavigationVM : NavigationVM
    {
        public DummyNavigationVM()
        {
            VMList.Add(new MyVMPage() { Title = "Title 1" });
            VMList.Add(new MyVMPage() { Title = "Title 2 mit etwas mehr Text damit es zu lang wird" });
            VMList.Add(new MyVMPage() { Title = "Title 3" });
            VMList.Add(new MyVMPage() { Title = "Title 4 mit noch was" });
            VMList.Add(new MyVMPage() { Title = "Title 5" });
        }

        private class MyVMPage : VMPage
        { }
    }
}
