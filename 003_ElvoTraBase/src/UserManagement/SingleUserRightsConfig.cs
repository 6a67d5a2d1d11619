/*
 * Stores a user's allowed rights as GUIDs and maps them to UserRight values through a static
 * table. The table is built once by reflection from the UserRightGUIDAttribute on each enum
 * member. Unknown GUIDs are dropped when read, and the table constructor rejects GUIDs that are
 * used twice.
 */
namespace ElvoTra.Base.UserManagement
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using ElvoTra.Base.Persistence;

  [ElvoTraSave("1C6218B1-188A-49F6-B7E4-D9E58A702E29", Version = 2)]
  public class SingleUserRightsConfig
  {
    public IEnumerable<UserRight> AllowedRightsMapped
    {
      get
      {
        // Unknown GUIDs are filtered first, so the reverse lookup by Single always finds a key. It
        // finds exactly one because duplicate GUIDs fail the table's constructor. Each lookup
        // scans the whole table.
        return
          this.AllowedRightsGuids
            .Where(x => UserRightsWithGuidsProvider.UserRightsWithGuids.ContainsValue(x))
            .Select(x => UserRightsWithGuidsProvider.UserRightsWithGuids.Single(y => y.Value == x).Key).ToList();
      }
      set
      {
        // The indexer throws KeyNotFoundException for a value that is not a defined enum member.
        this.AllowedRightsGuids = value.Select(x => UserRightsWithGuidsProvider.UserRightsWithGuids[x]).ToList();
      }
    }

    [ElvoTraSave("67F57DFF-2F04-449E-B78C-4927F39C2AC9")]
    public string UserName = "Unknown";

    [ElvoTraSave("50736688-8451-48ED-84AC-DBE769713A00")]
    public List<string> InheritFromUserNames = new List<string>();

    [ElvoTraSave("6E0EC45D-86E9-45AF-A3AA-124A5BCC706D", FirstVersion = 2)]
    public List<Guid> AllowedRightsGuids = new List<Guid>();
  }

  internal static class UserRightsWithGuidsProvider
  {
    static UserRightsWithGuidsProvider()
    {
      var idsWithGuids = new Dictionary<UserRight, Guid>();
      Type enumType = typeof(UserRight);
      foreach (UserRight right in Enum.GetValues(typeof(UserRight)))
      {
        // GetMember looks up by name, and the DeclaringType filter keeps only the enum's own
        // field.
        var memberInfo = enumType.GetMember(right.ToString()).First(m => m.DeclaringType == enumType);
        // Indexing [0] needs every enum member to carry the attribute. A member without it throws
        // here, and a static constructor that throws leaves the type unusable with
        // TypeInitializationException.
        Guid guid = ((UserRightGUIDAttribute)memberInfo.GetCustomAttributes(typeof(UserRightGUIDAttribute), false)[0]).GUID;
        idsWithGuids.Add(right, guid);
      }

      UserRightsWithGuids = idsWithGuids;
      // The check runs after the assignment because it reads the property.
      throwIfSameGuidIsUsedMultipleTimes();
    }

    private static void throwIfSameGuidIsUsedMultipleTimes()
    {
      var guidsUsedMultipleTimes = UserRightsWithGuids.GroupBy(x => x.Value).Where(x => x.Count() > 1).ToList();
      if (guidsUsedMultipleTimes.Any())
      {
        throw new Exception("User Right GUID is used for multiple Rights: " + guidsUsedMultipleTimes.First().Key);
      }
    }

    public static Dictionary<UserRight, Guid> UserRightsWithGuids
    {
      get;
    }
  }
}
