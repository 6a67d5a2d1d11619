/*
 * Turns the stored rights configuration into one SingleUserRights per user, the default entry
 * included. Each user gets its own rights and the rights inherited from the users it names,
 * searched across all entries.
 */
namespace ElvoTra.Base.UserManagement
{
  using System.Collections.Generic;
  using System.Linq;

  using ElvoTra.Base.Extensions;

  public static class ConfigToModelConverter
  {
    public static IEnumerable<SingleUserRights> ConvertConfigToModel(AllUserRightsConfig aAllUserRightsConfig)
    {
      // AllWithDefault is read again for every element, so each user gets a freshly built list as
      // inheritance source, and the default entry can be inherited from too.
      var result = aAllUserRightsConfig.AllWithDefault.Select(x => ConfigToSingleUserRights(x, aAllUserRightsConfig.AllWithDefault)).ToList();

      return result;
    }

    public static SingleUserRights ConfigToSingleUserRights(SingleUserRightsConfig aConfig,
                                                            IEnumerable<SingleUserRightsConfig> aAllRights)
    {
      // Own and inherited rights are filtered separately, each through
      // RemoveWhereDependencyMissing.
      var ownRights = aConfig.AllowedRightsMapped.RemoveWhereDependencyMissing().ToList();
      var inheritedRights = UserRightsInheritanceHelper.GetInheritedRights(aConfig.InheritFromUserNames, aAllRights).ToList();
      inheritedRights = inheritedRights.RemoveWhereDependencyMissing().ToList();
      return new SingleUserRights(aConfig.UserName,
                                  ownRights,
                                  inheritedRights);
    }
  }
}
