/*
 * Extension method that shows an error dialog for file-related exceptions and rethrows anything
 * else.
 */
namespace ElvoTra.Base
{
	using System;
	using System.IO;

	public static class FileExceptionHandler
	{
		public const string OnlyEnglishWarning = "Please make sure that the filename with path only contain english characters.";

		public static void HandleAndShowFileExceptionOrRethrow(this Exception aException, string aExceptionString = "Error accessing file")
		{
			// The dialog text puts the caller's message above the exception message, and the full
			// exception text is passed as the third argument.
			if (IsFileException(aException))
			{
				DialogHelper.ShowError(
					$"{aExceptionString}\n\n{aException.Message}",
					"ElvoTra Error",
					aException.ToString());
			}
			else
			{
				ElvoTraExceptionHelper.ThrowExceptionKeepStackTrace(aException);
			}
		}

		public static bool IsFileException(Exception aException)
			=> aException is ElvoTraFileFormatException ||
			aException is IOException ||
			aException is UnauthorizedAccessException;
	}
}
