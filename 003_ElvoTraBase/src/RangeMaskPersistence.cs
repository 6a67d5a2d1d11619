/*
 * Loads named masks from a text file, shows them in a popup dialog, and saves the list back to the
 * same file after each add or delete. RangeMaskPersistence keeps the master list and wires the
 * view-model's commands and events to its private methods. The view-model's Masks holds only a
 * sorted, filtered copy that is rebuilt after every change. The file stores each mask as a name
 * line followed by a mask line. LoadMasksFromStreamReader rebuilds the list by pairing those
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace ElvoTra.Base
{
    public class RangeMaskPersistence
    {
        private readonly string fileName;
        private readonly RangeMaskPersistenceVM rangeMaskPersistenceVM;
        private List<MaskWithName> masks = new List<MaskWithName>();
        /// <summary>
        /// Holds a clone of the mask last passed to SetCurrentMaskForSave. While it is null, the
        /// add command cannot run.
        /// </summary>
        private RangeMask currentMaskForAdd;

        public RangeMaskPersistence(string aFileName)
        {
            fileName = aFileName;

            rangeMaskPersistenceVM = new RangeMaskPersistenceVM();
            rangeMaskPersistenceVM.AddMaskCommand = new ActionCommand(() => addMaskIfPossible(currentMaskForAdd, fileName), () => currentMaskForAdd != null);
            rangeMaskPersistenceVM.DeleteSelectedMaskCommand = new ActionCommand(() => deleteSelectedMask(rangeMaskPersistenceVM.SelectedMask, fileName), () => rangeMaskPersistenceVM.SelectedMask != null);
            // Selecting an entry in the list forwards its mask to outside subscribers.
            rangeMaskPersistenceVM.OnSelectedMaskChanged += p => OnNewMaskSelected?.Invoke(p);
            // Any change to the search text rebuilds the visible list from the master list.
            rangeMaskPersistenceVM.OnSearchStringChanged += (_) => updateVMMasks();
        }

        public event Action<RangeMask> OnNewMaskSelected;

        public void ShowUserMasksDialog()
        {
            var myPopUpWindow = new PopupWindow();
            var myView = new RangeMaskPersistenceView();
            myView.DataContext = rangeMaskPersistenceVM;
            myPopUpWindow.HostedContent = myView;
            myPopUpWindow.InitialWidth = 300;
            myPopUpWindow.InitialHeight = 400;
            myPopUpWindow.Title = "User Masks";
            myPopUpWindow.Show();

            // The file is reread each time the dialog is opened, so the master list reflects the
            // file rather than earlier in-memory state.
            masks = loadMasks(fileName);
            updateVMMasks();
        }

        private void updateVMMasks() => rangeMaskPersistenceVM.Masks = getFilteredOrAllMasks(rangeMaskPersistenceVM.SearchString).OrderBy(x => x.Name).ToList();
        /// <summary>
        /// With blank search text the master list itself is returned; updateVMMasks still hands the
        /// view a new list through ToList. Matching is a case-insensitive substring test on the
        /// name.
        /// </summary>
        private List<MaskWithName> getFilteredOrAllMasks(string aParameter) => !string.IsNullOrWhiteSpace(aParameter) ? masks.FindAll(x => x.Name.ContainsIgnoreCase(aParameter)) : masks;

        public void SetCurrentMaskForSave(RangeMask aCurrentMaskForSaveOrNull)
        {
            // The clone keeps later edits to the caller's mask from changing what gets saved.
            currentMaskForAdd = aCurrentMaskForSaveOrNull?.Clone();
        }

        private void deleteSelectedMask(MaskWithName aSelectedMask, string aPath)
        {
            masks.Remove(aSelectedMask);
            updateVMMasks();
            // The whole remaining list is rewritten to the file after every delete.
            saveMasks(masks, aPath);
        }

        private void addMaskIfPossible(RangeMask aMask, string aFileName)
        {
            if (checkIfMaskCanBeAdded(rangeMaskPersistenceVM.CurrentMaskName.Value, aMask, masks))
            {
                // An entry with the same name, compared ignoring case, is removed first, so a
                // confirmed overwrite replaces it rather than leaving two.
                removeMaskDuplicateIfExists();
                var newMask = new MaskWithName(rangeMaskPersistenceVM.CurrentMaskName.Value, aMask);
                masks.Add(newMask);
                saveMasks(masks, aFileName);
                rangeMaskPersistenceVM.CurrentMaskName.ValueSilent = null;
                // Clearing the search already rebuilds the list through the search event. The
                // explicit rebuild below also covers a search that was already null.
                rangeMaskPersistenceVM.SearchString = null;
                updateVMMasks();
                // Selecting the new entry also raises OnNewMaskSelected with its mask.
                rangeMaskPersistenceVM.SelectedMask = newMask;
            }
        }

        private static bool checkIfMaskCanBeAdded(string aMaskName, RangeMask aMask, List<MaskWithName> aMasks)
        {
            // All three checks run and each shows its own message, so the overwrite question can
            // appear even when the mask or the name is missing. The add succeeds only if every
            // check passes.
            var result = aMask.Ranges.Any();
            if (!result)
                DialogHelper.ShowInformation("Please set a mask first", "ElvoTra Information", null);
            var rangeMaskNameSet = !string.IsNullOrWhiteSpace(aMaskName);
            if (!rangeMaskNameSet)
                DialogHelper.ShowInformation("Please specify a name for the mask first", "ElvoTra Information", null);
            var maskNameNotUsed = !aMasks.Any(x => x.Name.EqualsIgnoreCase(aMaskName));
            if (!maskNameNotUsed)
                maskNameNotUsed = askUserIfMaskShouldBeOverwritten(aMaskName);
            return result && rangeMaskNameSet && maskNameNotUsed;
        }

        private void removeMaskDuplicateIfExists() => 
            masks.RemoveAll(x => x.Name.EqualsIgnoreCase(rangeMaskPersistenceVM.CurrentMaskName.Value));

        private static bool askUserIfMaskShouldBeOverwritten(string value) =>
            DialogHelper.ShowYesNo($"A mask with the name '{value}' already exists. Overwrite?", "ElvoTra Question", ElvoTraDialogIcon.Question, null, null) ==
            ElvoTraDialogResult.Yes;

        public const string MaskNamePrefix = "Name = ";
        public const string MaskPrefix = "Mask = ";

        /// <summary>
        /// The file is overwritten with two lines per mask. For example, an entry named "A" gives
        /// "Name = A" followed by "Mask = " and the mask string.
        /// </summary>
        private static void saveMasks(List<MaskWithName> masks, string aFileName)
        {
            // The target folder is created first, so the writer can create the file in a folder
            // that does not exist yet.
            Directory.CreateDirectory(FileHelper.GetDirectoryNameOrThrow(aFileName));
            using (var streamWriter = new StreamWriter(aFileName))
            {
                foreach (var mask in masks)
                {
                    streamWriter.WriteLine(MaskNamePrefix + mask.Name);
                    var maskString = RangeMaskHelper.RangeMaskToMaskString(mask.Mask);
                    streamWriter.WriteLine(MaskPrefix + maskString);
                }
            }
        }

        /// <summary>
        /// A missing file gives an empty list. A read or parse failure shows an error dialog and
        /// also gives an empty list.
        /// </summary>
        private static List<MaskWithName> loadMasks(string aFileName)
        {
            try
            {
                if (File.Exists(aFileName))
                {
                    using (var streamReader = new StreamReader(aFileName))
                    {
                        return LoadMasksFromStreamReader(streamReader);
                    }
                }
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError($"Error loading mask from file:\n{aFileName}", "Error", ex.ToString());
            }
            return new List<MaskWithName>();
        }

        private class ParseInfo
        {
            public string Name { get; set; }
            public string Mask { get; set; }
            internal void Clear()
            {
                Name = null;
                Mask = null;
            }
        }

        /// <summary>
        /// A name line first stores any completed pair, then starts a new one. A mask line sets or
        /// replaces the mask of the current pair. All other lines are ignored. End of input stores
        /// the last pair. A name that never gets a mask line is overwritten by the next name line
        /// and so dropped.
        /// </summary>
        public static List<MaskWithName> LoadMasksFromStreamReader(StreamReader streamReader)
        {
            var masks = new List<MaskWithName>();
            var parseInfo = new ParseInfo();
            while (true)
            {
                string line = streamReader.ReadLine();
                if (line == null)
                {
                    addMaskIfComplete(masks, parseInfo);
                    break;
                }

                if (line.StartsWith(MaskNamePrefix))
                {
                    addMaskIfComplete(masks, parseInfo);
                    parseInfo.Name = line.Substring(MaskNamePrefix.Length);
                }
                else if (line.StartsWith(MaskPrefix))
                {
                    parseInfo.Mask = line.Substring(MaskPrefix.Length);
                }
            }
            return masks;
        }

        private static void addMaskIfComplete(List<MaskWithName> masks, ParseInfo aParseInfo)
        {
            // Only null counts as missing, so an empty name or mask text after the prefix still
            // makes a complete entry.
            if (aParseInfo.Name != null && aParseInfo.Mask != null)
            {
                var mask = RangeMaskHelper.MaskStringToRangeMask(aParseInfo.Mask);
                var maskWithName = new MaskWithName(aParseInfo.Name, mask);
                masks.Add(maskWithName);
                aParseInfo.Clear();
            }
        }
    }
}
