/*
 * Runs a one-time settings migration guarded by a marker file. Once that file exists, both entry
 * points return at once. RunUpgradeProcess analyses the target list, and if anything is found it
 * asks the user in a dialog before copying with progress. UpgradeSilent copies without asking and
 * only logs. Each path writes the marker once it has finished, so the migration is not offered
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class VersionUpdaterHelper
    {
		public static bool RunUpgradeProcess(List<UpdaterTargetBase> aConfiguredList, string aIsUpgradedFileName, string aHeadingString = null, string aFooterString = null)
		{
			// Returns true only when the user agreed and the copy was run.
			if (isUpgraded(aIsUpgradedFileName))
			{
				return false;
			}

			var preList = UpdaterAnalyser.AnalyseUpdateList(aConfiguredList);
			// Analysis errors are shown, but whatever results were found are still offered below.
			if (preList.ErrorString != null)
			{
				DialogHelper.ShowError(@"Version Updater: Errors occured while searching for old settings", "ElvoTra Error", preList.ErrorString);
			}

			var list = preList.Results;
			// With nothing to copy, the marker is written without showing any dialog.
			if (!list.Any())
			{
				setUpgraded(aIsUpgradedFileName);
				return false;
			}

			return askAndCopy(list, aIsUpgradedFileName, aHeadingString, aFooterString);
		}

		// Apart, so the check above runs where the view can't be loaded (Mono has no WPF).
		private static bool askAndCopy(IEnumerable<SourceAndTargetVM> list, string aIsUpgradedFileName, string aHeadingString, string aFooterString)
		{
			var vm = new VersionUpdaterVM(list);
			var view = new VersionUpdaterView() { DataContext = vm };
			if (aHeadingString != null)
			{
				vm.HeadingString = aHeadingString;
			}
			if (aFooterString != null)
			{
				vm.FooterString = aFooterString;
			}

            var windowOpenInfo = new WindowOpenInfo(WindowOpenPosition.CenterScreen) { TopMost = true };
            var res = DialogHelper.ShowDialog(view, null, ElvoTraDialogResults.YesNo_YesPreselected, 800, 600, windowOpenInfo, dialogCaller: nameof(RunUpgradeProcess));

            // Any result other than Yes skips the copy but still writes the marker below, so the
            // user is not asked again.
            if (res == ElvoTraDialogResult.Yes)
			{
				var copyResult = UpdaterCopyer.CopyShowProgressAskUserForOverwrite(list);

				if (!copyResult.Exceptions.Any())
				{
					DialogHelper.ShowInformation(@"Successfully copied " + copyResult.CopiedTargetFiles.Length + " files/folders.", "ElvoTra Information");
				}
				else
				{
					DialogHelper.ShowError(@"Copied " + copyResult.CopiedTargetFiles.Length + " files/folders.\n\nErrors occured:\n\n" + StringHelper.StringListToString(copyResult.Exceptions, "\r\n"), "ElvoTra Error");
				}

				// Returns true after the copy even when some items failed, since those failures
				// were already shown to the user.
				setUpgraded(aIsUpgradedFileName);
				return true;
			}

			setUpgraded(aIsUpgradedFileName);
			return false;
		}


		public static void UpgradeSilent(List<UpdaterTargetBase> aConfiguredList, string aIsUpgradedFileName, string aShortReason)
		{
			if (isUpgraded(aIsUpgradedFileName))
			{
				return;
			}

			string logHeader = "Version Updater - " + aShortReason +": ";

			var analyseResult = UpdaterAnalyser.AnalyseUpdateList(aConfiguredList);
			if (analyseResult.ErrorString != null)
			{
				Logger.Log(logHeader + "Errors occured while searching for old settings:\n" + analyseResult.ErrorString, LogLevel.Warning);
			}

			var list = analyseResult.Results;
			// Only null is tested here, and an empty list still goes through the copy.
			if (list != null)
			{
				// The asynchronous copy is waited on synchronously, so this method returns only
				// when copying is done.
				var copyResult = UpdaterCopyer.CopyAsync(list).GetAwaiter().GetResult();

				if (copyResult.CopiedTargetFiles.Any())
				{
					Logger.Log(logHeader + "Copied " + copyResult.CopiedTargetFiles.Length + " files / folders.", LogLevel.Info);
				}
				if (copyResult.Exceptions.Any())
				{
					Logger.Log(logHeader + "Errors occured while copying:\n" + StringHelper.StringListToString(copyResult.Exceptions, "\r\n"), LogLevel.Warning);
				}
			}

			// The marker is written whether or not the copy had errors.
			setUpgraded(aIsUpgradedFileName);
		}


		/// <summary>
		/// Only the existence of the marker file matters; its content is never read.
		/// </summary>
		private static bool isUpgraded(string aIsUpgradedFileName) => File.Exists(aIsUpgradedFileName);
        

		private static void setUpgraded(string aIsUpgradedFileName)
		{
			try
			{
				if (File.Exists(aIsUpgradedFileName))
				{
					return;
				}
				// The parent folder is created first, and Close releases the new empty file at
				// once.
				Directory.CreateDirectory(FileHelper.GetDirectoryNameOrThrow(aIsUpgradedFileName));
				File.Create(aIsUpgradedFileName).Close();
			}
			catch (Exception aException)
			{
				// Failures writing the marker go to the file exception handler. If the marker is
				// not written, the upgrade will be offered again next time.
				FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(aException, "Error writing upgrade info file");
			}
		}
	}
}
