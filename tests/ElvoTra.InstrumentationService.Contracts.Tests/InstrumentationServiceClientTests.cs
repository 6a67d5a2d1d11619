/*
 * Tests client helpers for the instrumentation service with hand-written fakes: a lock helper that
 * counts nested reservations, address choosers over a service finder, a finder that retries until
 * a time limit measured on a stepping clock, an endpoint resolver, and the equality of device
 * descriptions. The fakes count their calls, so the tests can check how often the server or the
 * finder is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.WCF;
using ElvoTra.InstrumentationService.Contracts;
using Xunit;

public class InstrumentationServiceClientTests
{
    /// <summary>
    /// Fake lock server: counts reserve and release calls; Grant sets the answer to each
    /// reservation.
    /// </summary>
    class CountingInterfaceManager : IInterfaceManagement
    {
        public bool Grant = true;
        public int Reserved, Released;
        public bool ReserveInterface(string ContractName, string ContractNamespace, Guid ReservingGuid) { Reserved++; return Grant; }
        public void ReleaseInterface(string ContractName, string ContractNamespace, Guid ReservedGuid) => Released++;
    }

    /// <summary>
    /// Fake finder: returns copies of Services, filtered by type name in FindService, and Calls
    /// counts both methods.
    /// </summary>
    class ListFinder : IWITecInstrumentationServerFinder
    {
        public List<HardwareServiceInfo> Services = new List<HardwareServiceInfo>();
        public int Calls;
        public List<HardwareServiceInfo> FindServer() { Calls++; return Services.ToList(); }
        public List<HardwareServiceInfo> FindService(string ServiceName, string ServiceType) { Calls++; return Services.Where(s => s.Typename == ServiceType).ToList(); }
    }

    /// <summary>
    /// Each read moves the clock 600 ms forward, so time passes only when the code under test asks
    /// for it.
    /// </summary>
    class SteppingClock : IDateTimeProvider
    {
        DateTime now = new DateTime(2024, 1, 1);
        public DateTime GetDateTime() => now = now.AddMilliseconds(600);
    }

    /// <summary>
    /// A spectrograph entry with the given metadata address and connection state.
    /// </summary>
    static HardwareServiceInfo Service(string mex, HardwareConnectionState state) =>
        new HardwareServiceInfo { Typename = "Spectrograph", MetadataAddress = mex, State = state };

    [Fact]
    public void LockHelper_ReleasesOnTheServerOnlyWhenTheLastNestedReservationIsReleased()
    {
        var manager = new CountingInterfaceManager();
        var helper = new AccumulatingInterfaceLockHelper(manager, Guid.NewGuid());

        // Two nested reservations; only the release of the last one may reach the server.
        Assert.True(helper.AddLock<IInterfaceManagement>());
        Assert.True(helper.AddLock<IInterfaceManagement>());
        helper.ReleaseLock<IInterfaceManagement>();
        Assert.Equal(0, manager.Released);
        helper.ReleaseLock<IInterfaceManagement>();
        // A third release with nothing held does not call the server again.
        helper.ReleaseLock<IInterfaceManagement>();
        Assert.Equal(1, manager.Released);

        // With the reservation refused, AddLock is false and the following release is not
        // forwarded.
        manager.Grant = false;
        Assert.False(helper.AddLock<IInterfaceManagement>());
        helper.ReleaseLock<IInterfaceManagement>();
        Assert.Equal(1, manager.Released);
    }

    [Fact]
    public void AddressChoosers_PickFirstOrChosenService_AndOnlineOnlySkipsOfflineOnes()
    {
        var finder = new ListFinder();
        finder.Services.Add(Service("net.tcp://a/mex", HardwareConnectionState.Offline));
        finder.Services.Add(Service("net.tcp://b/mex", HardwareConnectionState.Online));

        var any = new ManualOrFirstAvailableAddressChooser(finder);
        // With no service type set, the address is an empty string.
        Assert.Equal(string.Empty, any.ResolveMexAddress());
        any.SetServiceType("Spectrograph");
        // The first match is taken even though it is offline.
        Assert.Equal("net.tcp://a/mex", any.ResolveMexAddress());
        any.Choose(1);
        Assert.Equal("net.tcp://b/mex", any.ResolveMexAddress());
        // Two services, so index 2 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => any.Choose(2));

        var online = new ManualOrFirstOnlineOnlyAddressChooser(finder);
        online.SetServiceType("Spectrograph");
        // The offline entry is skipped, leaving one choice.
        Assert.Equal(1, online.Choices);
        Assert.Equal("net.tcp://b/mex", online.ResolveMexAddress());
    }

    [Fact]
    public void WaitingServerFinder_GivesUpWithAnEmptyListOnceItsTimeHasPassed()
    {
        var finder = new ListFinder();
        // A one-second limit and a finder that never returns a service.
        var waiting = new WaitingServerFinder(finder, TimeSpan.FromSeconds(1), new SteppingClock());

        Assert.Empty(waiting.FindServer());
        // With 600 ms per clock read, the test expects exactly two queries before the empty list
        // is returned.
        Assert.Equal(2, finder.Calls);
    }

    [Fact]
    public void EndpointResolver_BuildsTheEndpointFromTheMexAddressAndTheDictionary()
    {
        // The scheme is taken from the client binding so the addresses match whatever it uses.
        var scheme = WCFBindingsHelper.GetSimpleClientBinding().Scheme;
        var resolver = new EndpointResolver();
        resolver.SetMetadataAddress(scheme + "://server/ElvoTraInstrumentationService/mex");

        var endpoint = resolver.ResolveEndpoint<IInterfaceManagement>();

        // The last path segment is replaced by the endpoint name the resolver holds for the
        // contract.
        Assert.Equal(scheme + "://server/ElvoTraInstrumentationService/MutexInterfaceManagement", endpoint.Address.Uri.ToString());
        Assert.Equal("IInterfaceManagement", endpoint.Contract.Name);
        // A contract the resolver does not know gives ArgumentException.
        Assert.Throws<ArgumentException>(() => resolver.ResolveEndpoint<IDisposable>());
    }

    [Fact]
    public void DeviceInstanceDescription_EqualDescriptionsCountOnceInASet()
    {
        var a = new DeviceInstanceDescription { DeviceName = "Spectrograph", MetadataAddress = "net.tcp://a/mex", DeviceEnabled = true };
        // Differs from a only in address case and in ServiceStarted.
        var b = new DeviceInstanceDescription { DeviceName = "Spectrograph", MetadataAddress = "NET.TCP://A/MEX", DeviceEnabled = true, ServiceStarted = true };

        // Equal, Distinct and HashSet all count a and b as one, so Equals and GetHashCode must
        // both ignore these differences.
        Assert.Equal(a, b);
        Assert.Single(new[] { a, b }.Distinct());
        Assert.Contains(b, new HashSet<DeviceInstanceDescription> { a });
    }
}
