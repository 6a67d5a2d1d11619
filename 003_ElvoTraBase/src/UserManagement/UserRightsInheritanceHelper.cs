using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.UserManagement
{
    /// <summary>
    /// Helper functions for <see cref="SingleUserRightsConfig.InheritFromUserNames"/>.
    /// </summary>
    public static class UserRightsInheritanceHelper
    {
        /// <summary>
        /// <para>
        /// Calculates which rights are available due to inheritance.
        /// Rights are inherited from other users via <see cref="SingleUserRightsConfig.InheritFromUserNames"/>.
        /// </para>
        /// <para>
        /// Users that are inherited from indirectly are included.
        /// </para>
        /// </summary>
        public static IEnumerable<UserRight> GetInheritedRights(
            IEnumerable<string> aInheritFromUserNames,
            IEnumerable<SingleUserRightsConfig> aAllRights)
        {
            // A set so a right granted by several inherited users appears once.
            var inheritedRights = new HashSet<UserRight>();

            // Get also users we inherit from indirectly
            foreach (var inherited in GetInheritedUsersRecursive(aInheritFromUserNames, aAllRights))
            {
                // Throws if a name in the inheritance chain has no config or more than one.
                var inheritFrom = aAllRights.Single(x => x.UserName.Equals(inherited));
                // Only each user's own allowed rights are taken; their inherited rights are
                // covered because indirect users are visited too.
                inheritedRights.UnionWith(inheritFrom.AllowedRightsMapped);
            }

            return inheritedRights;
        }

        /// <summary>
        /// <para>
        /// Gets all users that are inherited from.
        /// </para>
        /// <para>
        /// The inheritance is computed recursively. If I inherit from Bob and Bob inherits alice, I'll get Alice and Bob.
        /// </para>
        /// <para>
        /// Circular inheritance (user A inherits from B, B inherits from C and C inherits from A) is handled: each user is visited only once.
        /// </para>
        /// </summary>
        public static IEnumerable<string> GetInheritedUsersRecursive(
            IEnumerable<string> aInheritFromUserNames,
            IEnumerable<SingleUserRightsConfig> aAllRights)
        {
            // Holds every user visited; a name is never expanded twice, so cycles end.
            var allKnown = new HashSet<string>();
            var toInherit = new HashSet<string>(aInheritFromUserNames);

            while(toInherit.Any())
            {
                // Order of visiting does not matter since the result is a set.
                var userNameToInherit = toInherit.First();
                toInherit.Remove(userNameToInherit);

                // Skip if already handled - prevents endless loop on circular inheritance
                if (allKnown.Contains(userNameToInherit))
                {
                    continue;
                }
                allKnown.Add(userNameToInherit);

                // find the user and add inheritance to recheck 
                var inheritFrom = aAllRights.Single(x => x.UserName.Equals(userNameToInherit));
                // Names already in allKnown may be re-added here; the check at the top of the loop
                // discards them.
                toInherit.UnionWith(inheritFrom.InheritFromUserNames);
            }
            
            // Includes the starting names themselves; an empty input gives an empty result.
            return allKnown;
        }


      
        /// <summary>
        /// <para>
        /// Gets whether <paramref name="aUserName"/> is allowed to inherit him <paramref name="aUserNameToInherit"/>.
        /// </para>
        /// <para>
        /// Checks that there is no circular inheritance (user A inherits from B, B inherits from C and C inherits from A).
        /// </para>
        /// </summary>
        public static bool IsInheritUserAllowed(string aUserName, string aUserNameToInherit, IEnumerable<SingleUserRightsConfig> aAllRights)
        {
            // not allow inherit self
            if (aUserName == aUserNameToInherit)
            { 
                // Self-inheritance is rejected before lookup, so it returns false even for unknown
                // names.
                return false;
            }
            
            // throws exception if usernames are not known
            var editedUser = aAllRights.Single(x => x.UserName.Equals(aUserName));
            
            // Is not allowed iff editedUser is part of the inherited users
            return !GetInheritedUsersRecursive(new string[]{aUserNameToInherit}, aAllRights).Any(x => x.Equals(aUserName));
        }
    }
}
