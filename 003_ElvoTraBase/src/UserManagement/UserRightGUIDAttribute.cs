/*
 * Attaches a Guid to a field, parsed from a string at construction; a malformed string is rethrown
 * as a FormatException that names the string and wraps the original error.
 */
using System;

namespace ElvoTra.Base.UserManagement
{
    [AttributeUsage( AttributeTargets.Field, Inherited = false)]
    public class UserRightGUIDAttribute : Attribute
    {
        public Guid GUID;
                
        public UserRightGUIDAttribute(string aGuid)
        {
            try
            {
                GUID = new Guid(aGuid);
            }
            catch (Exception ex)
            {
                throw new FormatException("Error parsing UserRightGUID \"" + aGuid + "\": " + ex.Message, ex);
            }
        }
    }
}
