/*
 * Opens a new message in the default mail handler by starting a mailto URI. Subject and body are
 * percent-encoded with Uri.EscapeDataString and added as query options only when non-null; the
 * recipient is inserted as given. For example, recipient X with subject "Hi you" gives
 * mailto:X?subject=Hi%20you.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ElvoTra.Base
{
    public class MailHelper
    {
        //see: https://en.wikipedia.org/wiki/Mailto
        public static void OpenNewMailWithMailTo(string aSubject, string aTo, string aBody)
        {
            string mailTo = @"mailto:" + aTo;

            if (aSubject != null || aBody != null)
            {
                mailTo += @"?";
                var options = new List<string>();

                if (aSubject != null)
                {
                    aSubject = Uri.EscapeDataString(aSubject);
                    options.Add("subject=" + aSubject);
                }

                if (aBody != null)
                {
                    aBody = Uri.EscapeDataString(aBody);
                    options.Add("body=" + aBody);
                }
                mailTo += string.Join("&", options);
            }
            Process.Start(mailTo);
        }
    }
}
