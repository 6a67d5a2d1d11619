/*
 * Persisted set of user rights: one default entry named "Default" plus a list of named users.
 */
namespace ElvoTra.Base.UserManagement
{
  using System.Collections.Generic;
  using System.Linq;

  using ElvoTra.Base.Persistence;

  [ElvoTraSave( "5EB55BF6-0479-47AB-9708-BEEC3625C855")]
  public class AllUserRightsConfig
  {
    public const string DefaultUserName = "Default";

    /// <summary>
    /// Builds a new list on each read with the default first. Users A and B give Default, A, B, and
    /// UserRights is not changed.
    /// </summary>
    public IEnumerable<SingleUserRightsConfig> AllWithDefault =>
      this.UserRights.ToList().Prepend(this.DefaultUserRights).ToList();

    [ElvoTraSave( "004EAFD0-66FF-451C-B75D-EB6190F96B25")]
    public SingleUserRightsConfig DefaultUserRights =
      new SingleUserRightsConfig { UserName = AllUserRightsConfig.DefaultUserName };

    [ElvoTraSave( "DD8B54A5-D369-4685-BE28-DD35E2C277A2")]
    public List<SingleUserRightsConfig> UserRights
      = new List<SingleUserRightsConfig>();
  }
}
