/*
 * Shows a filterable popup list of strings and reports the chosen entry through a callback. The
 * private constructor turns the given entries into row view models, marks the pinned ones from a
 * favorites text file for the given kind, builds the list once, and opens a PopupWindow hosting a
 * TextSearchView bound to a TextSearchVM. Each change of the filter text rebuilds ItemsFiltered
 * and selects its first row, and pinning or unpinning rebuilds the list as well. When the window
 * closes, the pinned texts are written back to the favorites file and OnPopupWindowClosed is
 * raised. During a unit test no window opens, and the static UnitTestResult decides the selection
 * instead.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
    /// <summary>
    /// Each setter raises PropChanged only on a real change: ItemsFiltered and SelectedItem compare
    /// by reference, FilterText by string value.
    /// </summary>
    public class TextSearchVM : VMBase
    {
        public string? ButtonText { get; set; }

        public IEnumerable<TextSearchEntryVM> ItemsFiltered
        { 
            get => itemsFiltered;
            set
            {
                // updateEntries always assigns a fresh list, so every rebuild notifies, even when
                // it holds the same rows in the same order.
                if (ReferenceEquals(itemsFiltered, value)) return;

                itemsFiltered = value;
                PropChanged();
            }
        }

        public TextSearchEntryVM? SelectedItem
        {
            get => selectedItem;
            set
            {
                if (ReferenceEquals(selectedItem, value)) return;

                selectedItem = value;
                PropChanged();
            }
        }

        public string? FilterText
        {
            get => filterText;
            set
            {
                if (filterText == value) return;

                filterText = value;
                PropChanged();
                // Raised after PropChanged and only when the text differs; TextSearchPopup
                // subscribes here to refilter and reselect.
                OnFilterTextChanged?.Invoke();
            }
        }

        public event Action? OnFilterTextChanged;

        public ActionCommand? UseResultCommand { get; set; }

        public ActionCommand? EscapeCommand { get; set; }

        public ActionCommand<TextSearchEntryVM>? PinCommand { get; set; }
        
        public ActionCommand<TextSearchEntryVM>? UnpinCommand { get; set; }

        public bool SupportFavorites { get; set; }

        public string? FavoritesErrorString { get; set; }

        public bool IsSingleLineDisplay { get; set; }


        private TextSearchEntryVM? selectedItem;
        private string? filterText;
        /// <summary>
        /// Starts as an empty array so bindings see a non-null sequence before the first
        /// updateEntries call replaces it.
        /// </summary>
        private IEnumerable<TextSearchEntryVM> itemsFiltered = new TextSearchEntryVM[0];
    }

    public class TextSearchEntryVM
    {
        public string Text { get; set; }
        public string? ToolTip { get; set; }
        
        public bool IsPinned { get; set; }

        /// <summary>
        /// updateEntries sets this on the last pinned row only when unpinned rows follow it, and
        /// clears it on every other row.
        /// </summary>
        public bool IsLastPinned { get; set; }

        public string? WarningText { get; }

        public bool IsGrayedOut { get; }

        /// <summary>
        /// The filter matches search words against this as well as against Text.
        /// </summary>
        public readonly string? HiddenSearchString;

        public TextSearchEntryVM(string aText, string? aHiddenSearchString = null, bool aIsFavorite = false, bool aIsLastFavorite = false, string? aWarningText = null, bool aIsGrayedOut = false)
        {
            Text = aText;
            HiddenSearchString = aHiddenSearchString;
            IsPinned = aIsFavorite;
            IsLastPinned = aIsLastFavorite;
            WarningText = aWarningText;
            IsGrayedOut = aIsGrayedOut;
        }
    }

    public class TextSearchPopup
    {
        /// <summary>
        /// Must be set before code under test opens a popup; handleUnitTest resets it to null on
        /// each use, so each opened popup needs it set again.
        /// </summary>
        public static string UnitTestResult = null!;

        private readonly Action<string> selectAction;
        private readonly List<TextSearchEntryVM> allEntryVMs;
        private readonly TextSearchVM vm;
        private readonly PopupWindow popupWindow;
        private readonly FavoritesKind favoritesKind;

        public record TextSearchPopupEntry(string Name, string? ToolTip = null, string? HiddenSearchString = null, string? WarningText=null, bool IsGrayedOut = false);

        /// <summary>
        /// Each value other than NoFavorites names its own favorites file through
        /// getFavoritesFileName, so popups of different kinds keep separate pins.
        /// </summary>
        public enum FavoritesKind
        {
            NoFavorites,
            ParticleScoutManagerSort,
            ElvoTraDatabaseTicketResponsibleUser,
            ElvoTraDatabaseTagSearch,
            ElvoTraDatabaseCalendarCategory,
            ElvoTraDatabaseUserForWorkFlow,
            PartDefinitionName,
            Test1,
            Test2,
            ElvoTraDatabaseOrderSummaryUser
        }

        public static TextSearchPopup OpenPopup(Action<string> aSelectAction, IEnumerable<string> aItems, UIElement? aOwnerForPositioningOrNull = null, FavoritesKind aFavoritesKind = FavoritesKind.NoFavorites, string? aUseResultButtonText = null)
        {
            // Plain strings become entries that carry only a Name.
            var wrapper = aItems.Select(x => new TextSearchPopupEntry(x)).ToList();
            var result = new TextSearchPopup(aSelectAction, wrapper, aOwnerForPositioningOrNull, aFavoritesKind, aUseResultButtonText);
            return result;
        }

        public static TextSearchPopup OpenPopup(Action<string> aSelectAction, IEnumerable<TextSearchPopupEntry> aItems, UIElement? aOwnerForPositioningOrNull = null, FavoritesKind aFavoritesKind = FavoritesKind.NoFavorites, string? aUseResultButtonText = null, bool aIsSingleLineDisplay = false)
        {
            var result = new TextSearchPopup(aSelectAction, aItems, aOwnerForPositioningOrNull, aFavoritesKind, aUseResultButtonText, aIsSingleLineDisplay);
            return result;
        }

        
        /// <summary>
        /// Order matters: vm must exist before updateEntries reads vm.FilterText, and pins are
        /// applied before the first build so pinned rows start at the top. In a unit test the
        /// constructor returns early and no window is created.
        /// </summary>
        private TextSearchPopup(Action<string> aSelectAction, IEnumerable<TextSearchPopupEntry> aItems, UIElement? aOwnerForPositioningOrNull = null, FavoritesKind aFavoritesKind = FavoritesKind.NoFavorites, string? aButtonText = null, bool aIsSingleLineDisplay = false)
        {
            if (UnitTestDetector.IsUnitTestActive())
            {
                handleUnitTest(aSelectAction, aItems);
                return;
            }
            favoritesKind = aFavoritesKind;
            allEntryVMs = toTextSearchEntryVMs(aItems);
            selectAction = aSelectAction;
            vm = createVM(aIsSingleLineDisplay);
            vm.ButtonText = aButtonText;
            var favorites = loadFavorites(favoritesKind);
            // Pins are matched by exact Text; saved names with no matching entry are not pinned,
            // and the next save writes only the pinned entries of this list.
            allEntryVMs.ForEach(x => x.IsPinned = favorites.Contains(x.Text));
            updateEntries();
            popupWindow = createPopupWindow(aOwnerForPositioningOrNull, vm);
        }

        private List<TextSearchEntryVM> toTextSearchEntryVMs(IEnumerable<TextSearchPopupEntry> aItems)
        {
            // Entries with blank names are dropped. The tooltip is the name, followed by a blank
            // line and the extra tooltip when one is given, e.g. Name "A" and ToolTip "B" give
            // "A\n\nB", and a null ToolTip gives just "A".
            return aItems
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .Select(x => new TextSearchEntryVM(x.Name, x.HiddenSearchString, aWarningText: x.WarningText, aIsGrayedOut: x.IsGrayedOut) { ToolTip = x.Name + (x.ToolTip != null ? "\n\n" + x.ToolTip : null)}).ToList();
        }

        public event Action? OnPopupWindowClosed;


        /// <summary>
        /// Throws when no result was set. It looks up the entry whose Name equals UnitTestResult,
        /// clears UnitTestResult before the not-found throw so the next test starts clean, then
        /// calls the select action directly.
        /// </summary>
        private static void handleUnitTest(Action<string> aSelectAction, IEnumerable<TextSearchPopupEntry> aItems)
        {
            if(UnitTestDetector.IsUnitTestActive() && UnitTestResult == null)
                throw new DialogUnitTester.DialogUnitTestException("TextSearchPopup opens but Unit Test Result is missing");

            if (UnitTestResult != null)
            {
                var resultEntry = aItems.SingleOrNull(x => x.Name == UnitTestResult);
                UnitTestResult = null!;   
                if(resultEntry == null)
                    throw new DialogUnitTester.DialogUnitTestException("TextSearchPopup opens but Unit Test Result is not in Items-List");
                aSelectAction.Invoke(resultEntry.Name);
            }
        }


        /// <summary>
        /// The commands and the filter event call back into this popup instance, so the view model
        /// must not outlive it.
        /// </summary>
        private TextSearchVM createVM(bool aIsSingleLineDisplay)
        {
            var aVM = new TextSearchVM();
            aVM.EscapeCommand = new ActionCommand(() => ClosePopupWindow());
            aVM.OnFilterTextChanged += () => updateEntriesAndSelectFirst();
            aVM.PinCommand = new ActionCommand<TextSearchEntryVM>(aElement => pin(aElement));
            aVM.UnpinCommand = new ActionCommand<TextSearchEntryVM>(aElement => unpin(aElement));
            aVM.SupportFavorites = favoritesKind != FavoritesKind.NoFavorites;
            aVM.IsSingleLineDisplay = aIsSingleLineDisplay;
            // With no selection the command only closes the window, and the select action is not
            // called.
            aVM.UseResultCommand = new ActionCommand(() =>
                {
                    if (aVM.SelectedItem != null)
                    {
                        var resultString = aVM.SelectedItem.Text;
                        Logger.Log($"TextSearchPopup Selected String \"{resultString}\"", LogLevel.UserAction);
                        selectAction.Invoke(resultString);
                    }

                    ClosePopupWindow();
                }
            );
            return aVM;
        }


        /// <summary>
        /// Positioning runs before focus is cleared. The filter box is focused only after IsOpen is
        /// set, so typing goes straight to the filter.
        /// </summary>
        private PopupWindow createPopupWindow(UIElement? aOwnerForPositioningOrNull, TextSearchVM aTextSearchVM)
        {
            var view = new TextSearchView() { DataContext = aTextSearchVM }; 
            var popupWindow = new PopupWindow { ShowBorder = false, HostedContent = view, MinWidth = 70, MaxHeight = 400};
            setOpenPositionForPopup(popupWindow, aOwnerForPositioningOrNull, view);
            workaroundForWPFFocusBug();
            popupWindow.IsOpen = true;
            popupWindow.OnClosed += popupWindow_OnClosed;
            view.FilterTextEdit.Focus();
            return popupWindow;
        }

        private static void workaroundForWPFFocusBug()
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Saves the pinned texts of this popup's entries, which replaces the file for this kind;
        /// NoFavorites skips the save inside saveFavorites.
        /// </summary>
        private void popupWindow_OnClosed()
        {
            var favorites = allEntryVMs.Where(x => x.IsPinned).Select(x => x.Text).ToList();
            saveFavorites(favoritesKind, favorites);
            OnPopupWindowClosed?.Invoke();
        }

        private static void setOpenPositionForPopup(PopupWindow aPopupWindow, UIElement? aOwnerForPositioningOrNull, TextSearchView aView)
        {
            var minWidth = 250;
            // Falls back to the element that has focus when the popup opens. This is read before
            // workaroundForWPFFocusBug clears the focus.
            aOwnerForPositioningOrNull ??= Keyboard.FocusedElement as UIElement;
            if (aOwnerForPositioningOrNull != null)
            {
                aPopupWindow.OpenPosition = WindowOpenPosition.OwnerBottomLeftOutside;
                aPopupWindow.PlacementTarget = aOwnerForPositioningOrNull;
                if (aOwnerForPositioningOrNull is FrameworkElement element)
                {
                    // The width is at least 250, or the owner's width if that is larger: an owner
                    // 320 wide gives 320, and one 100 wide gives 250.
                    minWidth = Math.Max(minWidth, (int)element.ActualWidth);
                }
            }

            aView.Width = minWidth;
        }

        public bool IsPopupOpen => popupWindow.IsOpen;

        public void ClosePopupWindow()
        {
            popupWindow.IsOpen = false;
        }

        private void updateEntriesAndSelectFirst()
        {
            updateEntries();
            vm.SelectedItem = vm.ItemsFiltered.FirstOrNull();
        }

        /// <summary>
        /// Rebuilds the visible list from allEntryVMs. Every search word from the filter must
        /// occur, ignoring case, in Text or HiddenSearchString. With exactly one word, entries that
        /// start with it move ahead; OrderBy is stable, so the original order holds within each
        /// group.
        /// </summary>
        private void updateEntries()
        {
            var newItems = new List<TextSearchEntryVM>();
            var filteredEntries = allEntryVMs.ToList();
            // Cleared on every entry, since the row marked last in a previous rebuild may be
            // filtered out or unpinned now.
            filteredEntries.ForEach(x => x.IsLastPinned = false);
            if (!string.IsNullOrWhiteSpace(vm.FilterText))
            {
                var searchWords = vm.FilterText.GetWordsOrQuotation();
                filteredEntries = filteredEntries.Where(x => searchWords.All(y => x.Text.ContainsIgnoreCase(y) || (x.HiddenSearchString != null && x.HiddenSearchString.ContainsIgnoreCase(y)))).ToList();
                if (searchWords.Length == 1)
                    filteredEntries = filteredEntries.OrderBy(x => x.Text.StartsWith(searchWords[0], StringComparison.InvariantCultureIgnoreCase) ? 0 : 1).ToList();
            }

            // Pinned rows are sorted by Text, which overrides the prefix ordering among them.
            // Unpinned rows keep the filtered order and follow after.
            var pinned = filteredEntries.Where(x => x.IsPinned).OrderBy(x => x.Text).ToList();
            var notPinned = filteredEntries.Where(x => !x.IsPinned).ToList();
            markLastPinnedAsLastFavorite(pinned, notPinned);

            newItems.AddRange(pinned);
            newItems.AddRange(notPinned);
            vm.ItemsFiltered = newItems;
        }

        private static void markLastPinnedAsLastFavorite(List<TextSearchEntryVM> aPinned, List<TextSearchEntryVM> aNotPinned)
        {
            var lastPinned = aPinned.LastOrDefault();
            // Nothing is marked when there are no pinned rows or no unpinned rows.
            if (lastPinned != null && aNotPinned.Count > 0)
                lastPinned.IsLastPinned = true;
        }

        private static string getFavoritesFileName(FavoritesKind aFavoritesKind)
        {
            // The kind's name is appended directly to the favorites directory path, e.g. Test1
            // gives "<path>Test1.txt".
            return $"{ElvoTraDirectories.ElvoTraTextFavoritesPath}{aFavoritesKind}.txt";
        }

        /// <summary>
        /// A missing file, NoFavorites, or a read error gives an empty list; errors are only logged
        /// as warnings, so the popup still opens.
        /// </summary>
        private static List<string> loadFavorites(FavoritesKind aFavoritesKind)
        {
            if(aFavoritesKind == FavoritesKind.NoFavorites)
                return new List<string>();

            var fileName = getFavoritesFileName(aFavoritesKind);
            try
            {
                if(File.Exists(fileName))
                   return File.ReadAllText(fileName).Split('\n').ToList();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), LogLevel.Warning);
            } 
            return new List<string>();
        }

        private static void saveFavorites(FavoritesKind aFavoritesKind, List<string> aFavorites)
        {
            if(aFavoritesKind == FavoritesKind.NoFavorites)
                return;

            var fileName = getFavoritesFileName(aFavoritesKind);
            // Joined with '\n' to match the split in loadFavorites.
            var fileContent = string.Join("\n", aFavorites);

            try
            {
                // The directory is created on first save; write failures are logged as warnings
                // and the pins are lost.
                ensureTextFavoritesDirectoryExists();
                File.WriteAllText(fileName, fileContent);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), LogLevel.Warning);
            }
        }


        private static void ensureTextFavoritesDirectoryExists()
        {
            if(!Directory.Exists(ElvoTraDirectories.ElvoTraTextFavoritesPath))
                Directory.CreateDirectory(ElvoTraDirectories.ElvoTraTextFavoritesPath);
        }


        /// <summary>
        /// Rebuilds the list so the row moves into the sorted pinned block; SelectedItem is left
        /// unchanged.
        /// </summary>
        private void pin(TextSearchEntryVM aElement)
        {
            aElement.IsPinned = true;
            updateEntries();
        }


        /// <summary>
        /// Rebuilds the list so the row returns to the unpinned block in filter order.
        /// </summary>
        private void unpin(TextSearchEntryVM aElement)
        {
            aElement.IsPinned = false;
            updateEntries();
        }
    }
}
