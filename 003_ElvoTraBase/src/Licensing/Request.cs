/*
 * Drives the license request dialog through a RequestVM whose commands start an ElvoTra Project or
 * Project Plus request. After the user confirms, the form is shown, its fields are validated, and
 * the request text is either saved to a file or placed in a new mail window. Cancellation is
 * signalled by OperationCanceledException, which the confirmation and validation helpers throw and
 * each command handler swallows. The request command sets softwareKind before showing the form,
 * and the send and save handlers later read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.Base.Licensing
{
	public class Request
	{
		private RequestedSoftwareKind softwareKind;

		private readonly IEnumerable<NetworkInterfaceInfo> networkInterfaces;
		/// <summary>
		/// Starts empty, so until UpdateLicenses is called the Project request is enabled and the
		/// Plus request is disabled.
		/// </summary>
		private IEnumerable<LicenseEntry> licenses = new List<LicenseEntry>();

		/// <summary>
		/// The same instance is passed to ShowDialog and used for CloseWindow, so send and save can
		/// close the open form.
		/// </summary>
		private readonly WindowOpenInfo windowOpenInfo = new WindowOpenInfo();

		public Request(IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			networkInterfaces = aNetworkInterfaces;
			// The command lambdas capture this instance, so they read the licenses field at
			// execution time and see later UpdateLicenses calls.
			VM = createVM();
		}

		public RequestVM VM { get; }

		public void UpdateLicenses(IEnumerable<LicenseEntry> aLicenses)
		{
			licenses = aLicenses;
		}

		private RequestVM createVM()
		{
			return new RequestVM
			{
				SaveToFileCommand = new ActionCommand(() => saveToFile()),
				SendMailCommand = new ActionCommand(() => sendMail()),
				RequestElvoTraProjectCommand = new ActionCommand(
					() => requestElvoTraProject(),
					() => !licenses.HasValidFeature(LicenseFeature.ElvoTraProject),
					UserRight.InstallDeleteLicenses),
				RequestElvoTraProjectPlusCommand = new ActionCommand(
					() => requestElvoTraProjectPlus(),
					() => licenses.HasValidFeature(LicenseFeature.ElvoTraProject) && !licenses.HasValidFeature(LicenseFeature.ElvoTraProjectPlus),
					UserRight.InstallDeleteLicenses)
			};
		}

		private void requestElvoTraProject()
		{
			try
			{
				throwIfUserCancelsReallyCreateProjectRequestDialog();
				VM.Caption = "Request ElvoTra Project";
				softwareKind = RequestedSoftwareKind.ElvoTraProject;
				show();
			}
			catch (OperationCanceledException) { }
		}

		private void requestElvoTraProjectPlus()
		{
			try
			{
				throwIfUserCancelsPlusAlreadyInstalledDialog(licenses);
				throwIfUserCancelsReallySendPlusRequestDialog();
				VM.Caption = "Request ElvoTra Project Plus";
				softwareKind = RequestedSoftwareKind.ElvoTraProjectPlus;
				show();
			}
			catch (OperationCanceledException) { }
		}

		private static void throwIfUserCancelsReallyCreateProjectRequestDialog()
		{
			if (DialogHelper.ShowOKCancel("Your department/working group should already own a\r\n" +
				"License Key for ElvoTra Project.\r\n" +
				"Contact the responsible person of your ElvoTra System\r\n" +
				"to get your License Key before sending a request.\r\n" +
				"Do you really want to send a request?", "ElvoTra Question").IsNoOrCancel())
			{
				throw new OperationCanceledException();
			}
		}

		private static void throwIfUserCancelsPlusAlreadyInstalledDialog(IEnumerable<LicenseEntry> aLicenses)
		{
			// The warning appears only for non-temporary licenses carrying the Plus feature;
			// declining it cancels before the second confirmation is shown.
			if (aLicenses.Any(x => !x.IsTemporary && x.HasFeature(LicenseFeature.ElvoTraProjectPlus)))
			{
				if (DialogHelper.ShowOKCancel("You already have a Plus license installed.\nPlease remove the license after upgrading to a new one.\n\nDo you really want to send a request?", "ElvoTra Question").IsNoOrCancel())
				{
					throw new OperationCanceledException();
				}
			}
		}

		private static void throwIfUserCancelsReallySendPlusRequestDialog()
		{
			if (DialogHelper.ShowOKCancel("You are about to send a request for ElvoTra Project Plus.\r\nBefore you send a request, please make sure that\r\n\r\n" +
				"* ElvoTra already received your ElvoTra Project Plus Order\r\n" +
				"* This is the computer for running ElvoTra Project Plus\r\n\r\n" +
				"Do you really want to send a request ?", "ElvoTra Question").IsNoOrCancel())
			{
				throw new OperationCanceledException();
			}
		}

		private static void throwIfNotAllFieldsFilledCorrectly(RequestVM aVM)
		{
			// The full name must have at least three characters, e.g. "Al" is rejected outright,
			// while other empty fields only prompt and can be overridden.
			if (string.IsNullOrWhiteSpace(aVM.FullName.Value) || aVM.FullName.Value.Length < 3)
			{
				DialogHelper.ShowInformation("Please enter your full name.");
				throw new OperationCanceledException();
			}
			var allStringFields = new List<string>
			{
				aVM.FullName.Value,
				aVM.Department.Value,
				aVM.Company.Value,
				aVM.City.Value,
				aVM.Country.Value,
				aVM.Reason.Value
			};
			if (allStringFields.Any(x => string.IsNullOrWhiteSpace(x)) && DialogHelper.ShowOKCancel("Please fill all request information fields.\n\nSend/Save Request anyway?", "ElvoTra Question").IsNoOrCancel())
			{
				throw new OperationCanceledException();
			}

			// The character check still runs after the user chose to send anyway; null fields are
			// skipped and each offending field is listed in full.
			var invalidCharacterCollection = allStringFields.NotNull().Where(x => x.Any(y => !SimpleCrypting.IsCharAllowed(y)));
			if (invalidCharacterCollection.Any())
			{
				var bulletList = string.Join("\n", invalidCharacterCollection.Select(x => " - \"" + x + "\"").ToList());
				DialogHelper.ShowWarning("Invalid character used:\n\n" + bulletList + "\n\nPlease use only letters A-Z without diacritic marks.");
				throw new OperationCanceledException();
			}
		}

		private void show()
		{
			var view = new RequestView();
			view.DataContext = VM;
			// The call blocks until the form closes, which happens after a successful send or save
			// through windowOpenInfo.
			DialogHelper.ShowDialog(view, "ElvoTra License Request Formular", windowOpenInfo: windowOpenInfo);
		}

		private void sendMail()
		{
			try
			{
				var requestString = checkFieldsAndCreateRequest();
				sendMail(softwareKind.ToProductName(), requestString);
				// CloseWindow runs only after success; a cancellation or validation failure leaves
				// the form open for corrections.
				windowOpenInfo.CloseWindow();
			}
			catch (OperationCanceledException) { }
		}

		private void saveToFile()
		{
			try
			{
				var requestString = checkFieldsAndCreateRequest();
				saveToFile(softwareKind.ToProductName(), requestString, VM.FullName.Value);
				windowOpenInfo.CloseWindow();
			}
			catch (OperationCanceledException) { }
		}

		private string checkFieldsAndCreateRequest()
		{
			// Validation runs first, so a cancelled check builds no request text.
			throwIfNotAllFieldsFilledCorrectly(VM);
			// Temporary licences and licences with ElvoTraControlSupport are left out of the
			// request.
			return RequestCreator.CreateRequest(licenses.Where(x => !x.IsTemporary && !x.License.Features.Contains(LicenseFeature.ElvoTraControlSupport)).Select(x => x.License).ToList(),
				RequestUserInfo.FromVM(VM, softwareKind),
				networkInterfaces);
		}

		private static void saveToFile(string aProductText, string aRequestText, string aFileAppendix)
		{
			var defaultFileName = "ElvoTra Request " + FileHelper.RemoveInvalidFileNameCharacters(aFileAppendix) + ".txt";
			// A null file name means the file dialog was cancelled; it becomes
			// OperationCanceledException so the form stays open.
			var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Select Request File Name", FileFilters.TXT, null, defaultFileName);
			if (fileName == null)
				throw new OperationCanceledException();

			try
			{
				// The saved file puts mailing instructions and a subject line above the request
				// text, since the file is meant to be sent by hand.
				var text = "Send the following Information (including encrypted Text Block)\nvia eMail to: licenses@vendor.example\n\neMail Subject: License Request: " + aProductText + "\n\n------------------------------------\n\n" + aRequestText;
				System.IO.File.WriteAllText(fileName, text);
			}
			catch (Exception ex) when (FileExceptionHandler.IsFileException(ex))
			{
				// After a file error is reported, the operation is cancelled so the form does not
				// close.
				FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error accessing file");
				throw new OperationCanceledException();
			}
		}

		private static void sendMail(string aProductText, string aRequestText)
		{
			// The user is told in advance to fall back to saving a file if no mail window opens.
			DialogHelper.ShowInformation("The Software will try to open a new eMail Window.\n\nIf this doesn't work, save the request into a file\nand send its content via webmail or from another computer.");
			var recipiant = "licenses@vendor.example";
			var subject = "Software License Request: " + aProductText;

			var message = aRequestText;
			MailHelper.OpenNewMailWithMailTo(subject, recipiant, message);
		}
	}
}
