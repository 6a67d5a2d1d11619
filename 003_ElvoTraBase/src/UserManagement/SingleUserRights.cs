/*
 * Holds one user's name together with snapshots of the directly allowed and the inherited rights,
 * plus their union, which is computed once in the constructor; every property is get-only, so the
 * object does not change after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.UserManagement
{
    /// <summary>
    /// Contains the rights of a single user.
    /// Inherited rights are included in <see cref="EffectiveRights"/>.
    /// </summary>
    public class SingleUserRights
    {
        public static SingleUserRights CreateWithNoFeatures()
        {
            // Both right lists are empty here, so EffectiveRights is empty as well.
            return new SingleUserRights(WindowsUserHelper.CurrentUserNameWithDomainPrefix, new List<UserRight>(), new List<UserRight>());
        }

        public SingleUserRights(string aUserName, IEnumerable<UserRight> aAllowed, IEnumerable<UserRight> aInherited)
        {
            // Names that are only whitespace are rejected too, and they are reported as an
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(aUserName))
            {
                throw new ArgumentNullException("aUserName");
            }

            UserName = aUserName;

            AllowedRights = aAllowed.ToList();

            InheritedRights = aInherited.ToList();

            // Union drops duplicates and keeps first-seen order, so allowed [A, B] with inherited
            // [B, C] gives [A, B, C].
            EffectiveRights = AllowedRights.Union(InheritedRights).ToList();
        }

        public string UserName
        {
            get;
        }

        public IEnumerable<UserRight> AllowedRights
        {
            get;
        }

        public IEnumerable<UserRight> InheritedRights
        {
            get;
        }

        /// <summary> <see cref="AllowedRights"/> and <see cref="InheritedRights"/> combined. </summary>
        public IEnumerable<UserRight> EffectiveRights
        {
            get;
        }

        public override string ToString()
        {
            return UserName;
        }
    }
}
