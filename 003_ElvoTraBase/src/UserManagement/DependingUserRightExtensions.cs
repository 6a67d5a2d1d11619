/*
 * Gives DependingUserRight.RemoveWhereDependencyMissing an extension-method form for sequences of
 * rights; it only forwards the sequence and returns the result.
 */
using System.Collections.Generic;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.Base.Extensions
{
    public static class DependingUserRightExtensions
    {
        /// <summary> See <see cref="DependingUserRight.RemoveWhereDependencyMissing"/>. </summary>
        public static IEnumerable<UserRight> RemoveWhereDependencyMissing(this IEnumerable<UserRight> aAllowedFeatures)
        {
            return DependingUserRight.RemoveWhereDependencyMissing(aAllowedFeatures);
        }
    }
}
