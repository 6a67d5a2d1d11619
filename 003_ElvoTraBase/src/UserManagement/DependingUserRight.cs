/*
 * Filters a set of granted user rights so that a right is kept only when the rights it depends on
 * are also granted. The dependency pairs live in one fixed static list, and
 * RemoveWhereDependencyMissing looks up each right's dependencies through GetDependingRights.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.UserManagement
{
    public class DependingUserRight
    {

        private static readonly IEnumerable<DependingUserRight> dependList = new List<DependingUserRight>()
        {
            new DependingUserRight(UserRight.TrueMatch_EditDatabase, UserRight.TrueMatch_Start)
        };



        private DependingUserRight(UserRight aUserRight, UserRight aDependingUserRight)
        {
            this.UserRight = aUserRight;
            this.DependingUserRights = aDependingUserRight;
        }

        private UserRight UserRight{ get; }

        private UserRight DependingUserRights { get; }
        
        public static IEnumerable<UserRight> RemoveWhereDependencyMissing(IEnumerable<UserRight> aAllowedFeatures)
        {
            var dependentList = new List<UserRight>();
            foreach (var aUserRight in aAllowedFeatures)
            {
                var dependedRights = GetDependingRights(aUserRight);
                // Dependencies are checked against the unfiltered input, so dropping one right
                // does not also drop the rights that depend on it.
                if (aAllowedFeatures.ContainsAll(dependedRights))
                {
                    dependentList.Add(aUserRight);
                }
            }
            return dependentList;
        }

        public static IEnumerable<UserRight> GetDependingRights (UserRight aUserRight)
        {
            return dependList.Where(x => x.UserRight == aUserRight).Select(x => x.DependingUserRights).ToList();
        }

    }
}
