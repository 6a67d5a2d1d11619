/*
 * Reports the current user's name and domain-qualified Windows name. It also reports whether the
 * process's Windows identity is in the built-in Administrators role, and caches that check after
 * it first runs.
 */
using System;
using System.Security.Principal;

namespace ElvoTra.Base
{
    public class WindowsUserHelper
    {
        //////////////////////////////////////////////////////////////////////////
        /// public
        public static string CurrentUserName
        {
            get
            {
                string name = "Unknown";
                string username = Environment.UserName;
                // An empty user name falls back to the literal "Unknown".
                if (username != string.Empty)
                {
                    name = username;
                }
                return name;
            }
        }

        public static string CurrentUserNameWithDomainPrefix
        {
            get
            {
                var identity = WindowsIdentity.GetCurrent();
                return identity.Name;
            }
        }

        public static bool IsUserAdministrator
        {
            get
            {
                // The role check runs once and its result is kept, so later changes to group
                // membership are not seen while the process runs.
                if (isUserAdministrator.HasValue)
                {
                    return isUserAdministrator.Value;
                }

                bool result;
                WindowsIdentity identity = null;
                try
                {
                    identity = WindowsIdentity.GetCurrent();
                    var principal = new WindowsPrincipal(identity);
                    result = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (UnauthorizedAccessException)
                {
                    result = false;
                }
                catch (Exception)
                {
                    // Any failure, including access denial, counts as not administrator, and that
                    // false is cached like a real answer.
                    result = false;
                }
                finally
                {
                    // The identity is disposed after the role check whether the check succeeded or
                    // threw. It is still null if GetCurrent itself failed.
                    identity?.Dispose();
                }
                isUserAdministrator = result;
                return result;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// variables
        private static bool? isUserAdministrator;
    }
}
