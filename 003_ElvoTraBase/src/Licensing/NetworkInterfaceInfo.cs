using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace ElvoTra.Base.Licensing
{
  /// <summary>
  /// One network adapter of this computer; licences with Binding=MAC are bound to its address.
  /// </summary>
  public class NetworkInterfaceInfo
  {
    public NetworkInterfaceInfo(string aMacAddress, string aDescription)
    {
      MacAddress = aMacAddress;
      Description = aDescription;
    }

    /// <summary> Upper-case hex bytes joined by colons, e.g. "0A:1B:2C:3D:4E:5F". </summary>
    public string MacAddress { get; }

    public string Description { get; }

    /// <summary>
    /// Every adapter with a hardware address; loopback adapters and empty addresses are left out.
    /// </summary>
    public static IReadOnlyList<NetworkInterfaceInfo> GetAllNetworkInterfaces()
    {
      return NetworkInterface.GetAllNetworkInterfaces()
        .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .Select(x => new { Bytes = x.GetPhysicalAddress().GetAddressBytes(), x.Description })
        .Where(x => x.Bytes.Length > 0 && x.Bytes.Any(y => y != 0))
        .Select(x => new NetworkInterfaceInfo(string.Join(":", x.Bytes.Select(y => y.ToString("X2"))), x.Description))
        .ToList();
    }
  }
}
