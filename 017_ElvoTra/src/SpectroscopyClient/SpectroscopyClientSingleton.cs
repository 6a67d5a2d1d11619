/*
 * Gives callers static async access to CCD camera and spectrograph services, routing most requests
 * through an Akka.NET actor system that the static constructor creates once. A manager actor
 * discovers service instances and hands out client actor info. The class stores that info in two
 * concurrent dictionaries under an integer handle, so callers first get a handle, pass it to the
 * operation methods and release it when done. Many operations wrap a delegate in a
 * PerformClientFunction or PerformAsyncClientFunction message and ask the handle's client actor to
 * run it against a service interface. They then turn the reply, a value or an exception object,
 * into a return value or a thrown exception. A few configuration and hardware methods skip the
 * actors and call the local instrumentation service over WCF, and Cleanup terminates the actor
 * system, after which the guarded methods throw.
 */
using Akka.Actor;
using Akka.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.CCDService.Contracts;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.WCF;
using System.ServiceModel;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectroscopyClient
{
    /// <summary>
    /// Static singleton class that provides access to CCDService and SpectographService to ElvoTra programs
    /// </summary>
    public static class SpectroscopyClientSingleton
    {
        /// <summary>
        /// The one actor system for all client traffic; ThrowIfCleanedUp reads its termination
        /// state to decide whether the class can still be used.
        /// </summary>
        private static readonly ActorSystem actorSystem;
        /// <summary>
        /// Manager actor that answers instance discovery (UpdateClientInstanceInfos), hands out
        /// client actor info for an instance number and client ID (GetClientActor), and accepts
        /// releases (ReleaseClientActor).
        /// </summary>
        private static readonly IActorRef InstanceManager;
        /// <summary>
        /// Maps each handle returned by GetCCDClientHandle to the client actor info it was made
        /// from; ExecuteAtCCDClientActor and ReleaseCCDClientHandle look handles up here.
        /// </summary>
        private static readonly IDictionary<int, ClientInstanceManagerActor.SpectroscopyClientActorInfo> CCDClientActors;
        /// <summary>
        /// Same role as the CCD map, for spectrograph handles; a handle is only looked up in the
        /// map that belongs to the kind of method it is passed to.
        /// </summary>
        private static readonly IDictionary<int, ClientInstanceManagerActor.SpectroscopyClientActorInfo> SpectrographClientActors;
        /// <summary>
        /// Shared logger for this assembly; LockCameraInterfaces writes lock failures to it, and
        /// Cleanup disposes it.
        /// </summary>
        public static readonly FileLogger SpectroscopyClientFileLogger;
        /// <summary>
        /// Runs once, before the first use of any static member, so the actor system, maps and
        /// logger exist for the whole process and are not rebuilt after Cleanup.
        /// </summary>
        static SpectroscopyClientSingleton()
        {
            // Sets the default timeout for every Ask that passes none, which covers most calls
            // below; for example, GetCCDClientHandle and each ExecuteAt... call wait up to 100
            // seconds for a reply before the task faults.
            var config = ConfigurationFactory.ParseString("akka.actor.ask-timeout = 100s");
            actorSystem = ActorSystem.Create("SpectroscopyClientsActorSystem", config);
            // Top-level manager actor under a fixed name; all discovery, handle and release
            // requests below go to it.
            InstanceManager = actorSystem.ActorOf(ClientInstanceManagerActor.GetProps(), "SpectroscopyClientInstancesManager");
            // Concurrent dictionaries because the static async methods may run on several threads
            // at once and all of them read or write the same maps.
            CCDClientActors = new ConcurrentDictionary<int, ClientInstanceManagerActor.SpectroscopyClientActorInfo>();
            SpectrographClientActors = new ConcurrentDictionary<int, ClientInstanceManagerActor.SpectroscopyClientActorInfo>();


            // The log file is only created when the first entry is written, so a process that
            // never logs leaves no file behind.
            SpectroscopyClientFileLogger = FileLogger.CreateFileOnFirstLogEntryLogger(ElvoTraDirectories.Instance.ElvoTraControlLogfilePath, "SpectroscopyClientDLL");
            UnhandledExceptionLoggerCurrentAppDomain.Register(SpectroscopyClientFileLogger);
        }

        /// <summary>
        /// Asks the manager to refresh its list of known service instances, searching for at most
        /// the given number of seconds. The Ask timeout is one second longer than the search, e.g.
        /// 5 gives 6 seconds, so the manager can finish a full search and still reply before the
        /// ask faults.
        /// </summary>
        public static async Task FindSpectroscopyServiceInstances(int MaximumFindDuration_s)
        {
            ThrowIfCleanedUp();
            await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(MaximumFindDuration_s), TimeSpan.FromSeconds(MaximumFindDuration_s + 1)).ConfigureAwait(false);
        }

        /// <summary>
        /// Terminates the actor system, which stops the manager and every client actor, and then
        /// disposes the logger. Because the static constructor does not run again, the class cannot
        /// be reused: once termination has completed, a second Cleanup or any guarded method throws
        /// ClientSingletonCleanedUpException.
        /// </summary>
        public static async Task Cleanup()
        {
            ThrowIfCleanedUp();
            //shoot down every associated Actor

            await actorSystem.Terminate().ConfigureAwait(false);
            SpectroscopyClientFileLogger.Dispose();
        }

        /// <summary>
        /// Refreshes the instance list and maps the camera service names to the numbers 1 to 3 in
        /// ascending order. For example, if the known instances are SpectralCamera3 and
        /// SpectralCamera1, the result is [1, 3]. Duplicate entries for a name still add its number
        /// once, and an empty instance list gives an empty sequence.
        /// </summary>
        public static async Task<IEnumerable<int>> GetAvailableCCDNumbers()
        {
            ThrowIfCleanedUp();
            var aIDs = new List<int>();
            // The argument 1 is the search duration in seconds, as in
            // FindSpectroscopyServiceInstances, while the ask itself uses the 100-second default
            // timeout.
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            var CCD1Installed = Infos.KnownInstances.Any(x => x.ServiceName == "SpectralCamera1");
            var CCD2Installed = Infos.KnownInstances.Any(x => x.ServiceName == "SpectralCamera2");
            var CCD3Installed = Infos.KnownInstances.Any(x => x.ServiceName == "SpectralCamera3");

            if (CCD1Installed)
                aIDs.Add(1);
            if (CCD2Installed)
                aIDs.Add(2);
            if (CCD3Installed)
                aIDs.Add(3);

            return aIDs;
        }

        /// <summary>
        /// Returns true only when exactly one known instance carries the camera service name for
        /// the number; zero matches or two or more matches give false.
        /// </summary>
        public static async Task<bool> IsCCDServiceInstanceAvailable(int aServiceInstanceNr)
        {
            ThrowIfCleanedUp();
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            // Numbers other than 1, 2 and 3 leave this placeholder in place, and the count below
            // then compares the instance names against it.
            var serviceName = "unavailable";
            switch (aServiceInstanceNr)
            {
                case 1:
                    serviceName = "SpectralCamera1";
                    break;
                case 2:
                    serviceName = "SpectralCamera2";
                    break;
                case 3:
                    serviceName = "SpectralCamera3";
                    break;
            }
            return Infos.KnownInstances.Count(aInfo => aInfo.ServiceName == serviceName) == 1;
        }

        /// <summary>
        /// Unlike IsCCDServiceInstanceAvailable, it reports the HardwareOnline flag of the matching
        /// instance rather than only its presence; an unknown number or a missing instance gives
        /// false.
        /// </summary>
        public static async Task<bool> IsCCDServiceInstanceOnline(int aServiceInstanceNr)
        {
            ThrowIfCleanedUp();
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            var serviceName = "unavailable";
            switch (aServiceInstanceNr)
            {
                case 1:
                    serviceName = "SpectralCamera1";
                    break;
                case 2:
                    serviceName = "SpectralCamera2";
                    break;
                case 3:
                    serviceName = "SpectralCamera3";
                    break;
            }
            // A null result is treated as offline.
            var infoOrNull = Infos.KnownInstances.SingleOrNull(aInfo => aInfo.ServiceName == serviceName);
            if (infoOrNull == null)
                return (false);
            else
                return (infoOrNull.HardwareOnline);
        }

        /// <summary>
        /// Asks the manager for a CCD client actor for the instance number and client ID, and
        /// returns the hash code of the reply as the handle every CCD operation below needs. The
        /// info is stored under that handle, replacing any entry already held under the same value.
        /// </summary>
        public static async Task<int> GetCCDClientHandle(int aServiceInstanceNr, Guid aClientID)
        {
            ThrowIfCleanedUp();
            var getActorMessage = new ClientInstanceManagerActor.GetClientActor(aServiceInstanceNr, ClientInstanceManagerActor.GetClientActor.ClientActorType.CCDClient, aClientID);
            var serviceActorReference = await InstanceManager.Ask<ClientInstanceManagerActor.SpectroscopyClientActorInfo>(getActorMessage).ConfigureAwait(false);
            // The handle is only this hash code, so its value has no meaning to callers beyond
            // being a key into CCDClientActors.
            var copy = serviceActorReference.GetHashCode();
            CCDClientActors[copy] = serviceActorReference;
            return (copy);
        }

        /// <summary>
        /// An unknown handle throws at once, without contacting the manager. Otherwise the manager
        /// is asked to release the stored client actor info; it confirms by replying with a
        /// ReleaseClientActor. An Exception reply is rethrown as it is, and any other reply becomes
        /// an UnexcpectedClientCallResultException.
        /// </summary>
        public static async Task ReleaseCCDClientHandle(int aClientHandle)
        {
            ThrowIfCleanedUp();
            if (!CCDClientActors.ContainsKey(aClientHandle))
                throw (new InvalidClientHandleException(aClientHandle));
            var releaseMessage = new ClientInstanceManagerActor.ReleaseClientActor(CCDClientActors[aClientHandle]);
            // The non-generic Ask returns the raw reply object, so the type tests below decide the
            // outcome instead of a cast.
            var res = await InstanceManager.Ask(releaseMessage).ConfigureAwait(false);
            if (res is ClientInstanceManagerActor.ReleaseClientActor)
                return;
            else if (res is Exception e)
                throw (e);
            else
                throw (new UnexcpectedClientCallResultException(res));
        }

        /// <summary>
        /// Forwards to SpectroscopySystemConfigurationChanged, so the spectrograph category is
        /// notified along with the CCD cameras.
        /// </summary>
        public static void CCDSystemConfigurationChanged()
        {
            SpectroscopySystemConfigurationChanged();
        }
        /// <summary>
        /// Opens a short-lived WCF client to the instrumentation service on the local machine and
        /// reports a configuration update for "CCD Cameras" and then for "Spectrographs". It
        /// neither calls ThrowIfCleanedUp nor uses the actor system. Any failure aborts the channel
        /// and is swallowed, so the caller gets no sign of it.
        /// </summary>
        public static void SpectroscopySystemConfigurationChanged()
        {
            IServiceInstanceManagement InstrumentationService = new ServiceInstanceManagementClient(WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(WCFBindingsHelper.AllowedBindingScheme + "://localhost/ElvoTraInstrumentationService/ServiceInstanceManagement"));

            try
            {
                (InstrumentationService as ICommunicationObject)?.Open();
                // If this first call throws, the "Spectrographs" notification is skipped and the
                // catch aborts the channel.
                InstrumentationService.ServiceConfigurationUpdated("CCD Cameras");
                InstrumentationService.ServiceConfigurationUpdated("Spectrographs");
                (InstrumentationService as ICommunicationObject)?.Close();
            }
            catch
            {
                (InstrumentationService as ICommunicationObject)?.Abort();
            }
        }

        /// <summary>
        /// Asks the instrumentation service for the available hardware in the "CCD Cameras"
        /// category and keeps only entries of type AvailableSpecCameraInfo. The fault carrying
        /// InstanceManagementFunctionCurrentlyNotPossibleException is turned into the local
        /// exception of that name, with the fault's reason text. Every other failure aborts the
        /// channel and yields an empty sequence.
        /// </summary>
        public static async Task<IEnumerable<AvailableSpecCameraInfo>> GetConnectedCameraInfos()
        {
            // Starts empty so that a failure caught below returns no cameras rather than null.
            IEnumerable<AvailableSpecCameraInfo> returnVal = Enumerable.Empty<AvailableSpecCameraInfo>();
            IServiceInstanceManagement svcMgnt = new ServiceInstanceManagementClient(WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(WCFBindingsHelper.AllowedBindingScheme + "://localhost/ElvoTraInstrumentationService/ServiceInstanceManagement"));
            try
            {
                (svcMgnt as ICommunicationObject)?.Open();
                var availableCams = await svcMgnt.GetAvailableHardwareInfos("CCD Cameras").ConfigureAwait(false);

                // ToList fixes the filtered items into a list now. If the Close below throws,
                // returnVal is already set, so the catch-all aborts the channel and the method
                // still returns this list.
                returnVal = availableCams.Where(aInfo => aInfo is AvailableSpecCameraInfo).Select(aInfo => (AvailableSpecCameraInfo)aInfo).ToList();

                (svcMgnt as ICommunicationObject)?.Close();
            }
            catch(FaultException<InstanceManagementFunctionCurrentlyNotPossibleException> x)
            {
                // x.Reason is the fault's FaultReason, and ToString gives its text for the new
                // exception's message.
                throw new InstanceManagementFunctionCurrentlyNotPossibleException(x.Reason.ToString());
            }
            catch
            {
                (svcMgnt as ICommunicationObject)?.Abort();
            }

            return returnVal;
        }

        /// <summary>
        /// Asks the instrumentation service to update its service instances from the hardware
        /// available in the "CCD Cameras" category. As in GetConnectedCameraInfos, the "currently
        /// not possible" fault is rethrown as the local exception, while other failures abort the
        /// channel and are swallowed.
        /// </summary>
        public static void TriggerHardwareUpdateInServiceInstances()
        {
            IServiceInstanceManagement InstrumentationService = new ServiceInstanceManagementClient(WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(WCFBindingsHelper.AllowedBindingScheme + "://localhost/ElvoTraInstrumentationService/ServiceInstanceManagement"));

            try
            {
                (InstrumentationService as ICommunicationObject)?.Open();
                InstrumentationService.UpdateServiceInstancesWithAvailableHardware("CCD Cameras");
                (InstrumentationService as ICommunicationObject)?.Close();
            }
            catch (FaultException<InstanceManagementFunctionCurrentlyNotPossibleException> e)
            {
                throw new InstanceManagementFunctionCurrentlyNotPossibleException(e.Reason.ToString());
            }
            catch
            {
                (InstrumentationService as ICommunicationObject)?.Abort();
            }
        }

        /// <summary>
        /// Locks the acquisition control, acquisition settings and camera settings interfaces of
        /// the handle's client actor by sending three Lock messages and awaiting all of the
        /// replies. Each reply must be an int, and on success the smallest is returned, e.g.
        /// replies 3, 1 and 2 give 1. If any reply is 0, the handle lookup fails or a reply is not
        /// an int, all three interfaces are unlocked and UnlockCameraInterfaces' result is returned
        /// instead.
        /// </summary>
        public static async Task<int> LockCameraInterfaces(int aClientHandle)
        {
            ThrowIfCleanedUp();

            var daqLock = new Lock<IAcquisitionControl>();
            var settingsLock = new Lock<IAcquisitionSettings>();
            var camLock = new Lock<ICameraSettings>();

            // Starts as {0} so that, when the await or the casts throw and the assignment below is
            // skipped, the check after the try treats the attempt as failed and unlocks.
            IEnumerable<int> LockResults = new[] { 0 };
            // All three asks start before any is awaited, so they are outstanding together; an
            // unknown handle makes each of these tasks faulted at once.
            var DAQLock = ExecuteAtCCDClientActor(aClientHandle, daqLock);
            var SettingsLock = ExecuteAtCCDClientActor(aClientHandle, settingsLock);
            var CameraLock = ExecuteAtCCDClientActor(aClientHandle, camLock);
            try
            {
                await Task.WhenAll(DAQLock, SettingsLock, CameraLock).ConfigureAwait(false);
                // The casts unbox the replies; a reply of another type, such as an exception
                // object sent back as the reply, throws here and goes to the catch.
                LockResults = new[] { (int)DAQLock.Result, (int)SettingsLock.Result, (int)CameraLock.Result };
            }
            catch (Exception e)
            {
                // Logs the first exception surfaced by WhenAll or by the casts; the method then
                // goes on to the failure check instead of throwing.
                SpectroscopyClientFileLogger.Log($"Could not lock Camera Interfaces for client Handle {aClientHandle}. Cause: {e}", LogLevel.Error);
            }

            //if one operation failed, we must clean up
            if (LockResults.Any(r => r == 0))
                return (await UnlockCameraInterfaces(aClientHandle).ConfigureAwait(false));
            else
                return (LockResults.Min());
        }

        /// <summary>
        /// Sends the three matching Unlock messages and returns the smallest int reply. Any
        /// exception, from an unknown handle or a reply that is not an int, makes it return 0.
        /// </summary>
        public static async Task<int> UnlockCameraInterfaces(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var daqUnlock = new Unlock<IAcquisitionControl>();
            var settingsUnlock = new Unlock<IAcquisitionSettings>();
            var camUnlock = new Unlock<ICameraSettings>();


            var DAQUnlock = ExecuteAtCCDClientActor(aClientHandle, daqUnlock);
            var SettingsUnlock = ExecuteAtCCDClientActor(aClientHandle, settingsUnlock);
            var CameraUnlock = ExecuteAtCCDClientActor(aClientHandle, camUnlock);
            try
            {
                await Task.WhenAll(DAQUnlock, SettingsUnlock, CameraUnlock).ConfigureAwait(false);
                // For example, replies 1, 1 and 2 give 1.
                return (new[] { (int)DAQUnlock.Result, (int)SettingsUnlock.Result, (int)CameraUnlock.Result }.Min());

            }
            catch
            {
                return (0); //indicate bad execution. just return 0 here as an exception should only indicate that the client has alerady been cleaned up! :o)
            }

        }

        /// <summary>
        /// The delegate runs against the handle's ICameraSettings interface and returns true once
        /// the call completes, and the reply is then matched by type. A boxed true returns normally
        /// and the listed exception types received as reply objects are rethrown. Anything else,
        /// false included, becomes an UnexcpectedClientCallResultException.
        /// </summary>
        public static async Task CameraSettingsConfigurationChanged(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ICameraSettings>((settings) =>
            {
                settings.CameraSettingsConfigurationChanged();
                return (true);
            });
            // When the handle is unknown or its client actor is Nobody, ExecuteAtCCDClientActor
            // returns an already faulted task, so those exceptions are thrown from this await
            // rather than reaching the switch.
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                // Constant pattern: it matches only a boxed bool whose value is true.
                case true:
                    return;
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                case EndpointNotFoundException e3:
                    throw (e3);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Reads the sensor information through the handle's ICameraInformation interface. A
        /// FaultException carrying NoSensorInformationException is unwrapped, so the caller gets
        /// the detail exception itself and not the WCF fault wrapper.
        /// </summary>
        public static async Task<CameraSensorInformation> GetSensorInformation(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ICameraInformation>((camInfo) =>
            {
                var camSensorInformation = camInfo.GetSensorInformation();
                return (camSensorInformation);
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case CameraSensorInformation info:
                    return (info);
                case FaultException<NoSensorInformationException> e1:
                    throw e1.Detail;
                case InvalidClientHandleException e2:
                    throw e2;
                case ClientInstanceNotAvailableException e3:
                    throw e3;
                case EndpointNotFoundException e4:
                    throw (e4);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Follows the same path as GetSensorInformation but calls GetCameraFeatures; a
        /// missing-sensor-information fault is unwrapped the same way.
        /// </summary>
        public static async Task<CameraFeatures> GetCameraFeatures(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ICameraInformation>((camInfo) =>
            {
                var camSensorInformation = camInfo.GetCameraFeatures();
                return (camSensorInformation);
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case CameraFeatures info:
                    return (info);
                case FaultException<NoSensorInformationException> e1:
                    throw e1.Detail;
                case InvalidClientHandleException e2:
                    throw e2;
                case ClientInstanceNotAvailableException e3:
                    throw e3;
                case EndpointNotFoundException e4:
                    throw (e4);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Fetches the acquisition settings protocol through ICameraInformation. Only a reply of
        /// the concrete type List&lt;AcquisitionSettingProtocolElement&gt; is accepted; every other
        /// reply, including exceptions received as replies, is wrapped in
        /// UnexcpectedClientCallResultException.
        /// </summary>
        public static async Task<IEnumerable<AcquisitionSettingProtocolElement>> GetLastAcquisitionSettings(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ICameraInformation>((camInfo) =>
            {
                var settingsProtocol = camInfo.GetAcquisitionSettingsProtocol();
                return (settingsProtocol);
            });

            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case List<AcquisitionSettingProtocolElement> s:
                    return (s);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Passes the caller's stream to the service's SetAcquisitionSettings through the handle's
        /// IAcquisitionSettings interface. The lambda captures the stream, which is only read when
        /// the client actor runs the delegate, so it has to stay readable until the returned task
        /// completes. Hardware-unavailable faults and parsing faults are unwrapped to their detail
        /// exceptions.
        /// </summary>
        public static async Task SetAcquisitionSettings(int aClientHandle, System.IO.Stream aSettingsTxtStream)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionSettings>((settings) =>
            {
                settings.SetAcquisitionSettings(aSettingsTxtStream);
                return (true);
            });

            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case true:
                    return;
                case FaultException<AcquisitionHardwareNotAvailableException> e1:
                    throw e1.Detail;
                case FaultException<ParsingSettingsStreamFailedException> e2:
                    throw e2.Detail;
                case InvalidClientHandleException e3:
                    throw e3;
                case ClientInstanceNotAvailableException e4:
                    throw e4;
                case EndpointNotFoundException e5:
                    throw (e5);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Sets one setting by name to a string value. Hardware-unavailable, unknown-setting and
        /// invalid-type faults are each unwrapped to their own detail exception, so callers can
        /// tell an unknown name from a value the service rejects by type.
        /// </summary>
        public static async Task SetAcquisitionSetting(int aClientHandle, string aSetting, string aValue)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionSettings>((settings) =>
            {
                settings.SetSingleAcquisitionSetting(aSetting, aValue);
                return (true);
            });

            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case true:
                    return;
                case FaultException<AcquisitionHardwareNotAvailableException> e1:
                    throw e1.Detail;
                case FaultException<UnknownAcquisitionSettingException> e2:
                    throw e2.Detail;
                case FaultException<InvalidAcquisitionSettingTypeException> e3:
                    throw e3.Detail;
                case InvalidClientHandleException e4:
                    throw e4;
                case ClientInstanceNotAvailableException e5:
                    throw e5;
                case EndpointNotFoundException e6:
                    throw (e6);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Any reply that implements IEnumerable&lt;AcquisitionSettingInfo&gt; is accepted, so the
        /// caller gets whatever collection type came back.
        /// </summary>
        public static async Task<IEnumerable<AcquisitionSettingInfo>> GetAcquisitionSettings(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionSettings>((settings) =>
            {
                var camSettings = settings.GetAcquisitionSettings();
                return camSettings;
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case IEnumerable<AcquisitionSettingInfo> i:
                    return (i);
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                case EndpointNotFoundException e3:
                    throw (e3);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// The type pattern bool b accepts both true and false, unlike the constant pattern in the
        /// methods that only signal completion.
        /// </summary>
        public static async Task<bool> IsAcquisitionActive(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionControl>((ctrl) =>
            {
                var res = ctrl.IsAcquisitionActive();
                return res;
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case bool b:
                    return (b);
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                case EndpointNotFoundException e3:
                    throw (e3);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Returns the float produced by the service's PrepareAcquisitionSeries unchanged; a
        /// preparation fault is unwrapped to its detail exception.
        /// </summary>
        public static async Task<float> PrepareAcquisitionSeries(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionControl>((ctrl) =>
            {
                var res = ctrl.PrepareAcquisitionSeries();
                return (res);
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case float i:
                    return (i);
                case FaultException<PreparationAcquisitionFailedException> e1:
                    throw e1.Detail;
                case InvalidClientHandleException e2:
                    throw e2;
                case ClientInstanceNotAvailableException e3:
                    throw e3;
                case EndpointNotFoundException e4:
                    throw (e4);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Starts a series with the given pipe request and maximum acquisition count. The delegate
        /// captures both and passes them to the service as given, a null maximum included. A start
        /// fault is unwrapped to its detail exception.
        /// </summary>
        public static async Task<SpectralDataPipeInfo> StartAcquisitionSeries(int aClientHandle, bool requestPipe, UInt64? MaximumNumberOfAcquisitions)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionControl>((ctrl) =>
            {
                var res = ctrl.StartAcquisitionSeries(requestPipe, MaximumNumberOfAcquisitions);
                return (res);
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case SpectralDataPipeInfo i:
                    return (i);
                case FaultException<StartAcquisitionFailedException> e1:
                    throw e1.Detail;
                case InvalidClientHandleException e2:
                    throw e2;
                case ClientInstanceNotAvailableException e3:
                    throw e3;
                case EndpointNotFoundException e4:
                    throw (e4);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Aborts the running series; as in CameraSettingsConfigurationChanged, only a boxed true
        /// counts as success.
        /// </summary>
        public static async Task AbortAcquisitionSeries(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<IAcquisitionControl>((ctrl) =>
            {
                ctrl.AbortAcquisitionSeries();
                return (true);
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case true:
                    return;
                case InvalidClientHandleException e2:
                    throw e2;
                case ClientInstanceNotAvailableException e3:
                    throw e3;
                case EndpointNotFoundException e4:
                    throw (e4);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Requests a data pipe through the handle's ISpectralCCDDataProvider&lt;ushort&gt;
        /// interface; an acquisition-not-active fault is unwrapped to its detail exception.
        /// </summary>
        public static async Task<SpectralDataPipeInfo> RequestStreamPipe(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ISpectralCCDDataProvider<ushort>>((dataProvider) =>
            {
                return dataProvider.RequestStreamPipe();
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case SpectralDataPipeInfo r:
                    return (r);
                case FaultException<AcquisitionNotActiveException> e2:
                    throw e2.Detail;
                case InvalidClientHandleException e3:
                    throw e3;
                case ClientInstanceNotAvailableException e4:
                    throw e4;
                case EndpointNotFoundException e5:
                    throw (e5);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Fetches the latest data as SpectralCCDData&lt;ushort&gt; through the same data provider
        /// interface as RequestStreamPipe, with the same error mapping.
        /// </summary>
        public static async Task<SpectralCCDData<ushort>> GetLatestSpectralData(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformClientFunction<ISpectralCCDDataProvider<ushort>>((dataProvider) =>
            {
                return dataProvider.GetLatestSpectralData();
            });
            var res = await ExecuteAtCCDClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case SpectralCCDData<ushort> r:
                    return (r);
                case FaultException<AcquisitionNotActiveException> e2:
                    throw e2.Detail;
                case InvalidClientHandleException e3:
                    throw e3;
                case ClientInstanceNotAvailableException e4:
                    throw e4;
                case EndpointNotFoundException e5:
                    throw (e5);
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Spectrograph counterpart of GetAvailableCCDNumbers: a one-second refresh, then the
        /// numbers 1 to 3 for the names Spectrograph1 to Spectrograph3 in ascending order, e.g. a
        /// list with only Spectrograph2 gives [2].
        /// </summary>
        public static async Task<IEnumerable<int>> GetAvailableSpectrographNumbers()
        {
            ThrowIfCleanedUp();
            var aIDs = new List<int>();
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            // Although these variables are named after CCDs, they test the spectrograph service
            // names.
            var CCD1Installed = Infos.KnownInstances.Any(x => x.ServiceName == "Spectrograph1");
            var CCD2Installed = Infos.KnownInstances.Any(x => x.ServiceName == "Spectrograph2");
            var CCD3Installed = Infos.KnownInstances.Any(x => x.ServiceName == "Spectrograph3");

            if (CCD1Installed)
                aIDs.Add(1);
            if (CCD2Installed)
                aIDs.Add(2);
            if (CCD3Installed)
                aIDs.Add(3);

            return aIDs;
        }

        /// <summary>
        /// True only when exactly one known instance carries the spectrograph name for the number;
        /// numbers other than 1 to 3 keep the placeholder name.
        /// </summary>
        public static async Task<bool> IsSpectrographServiceInstanceAvailable(int aServiceInstanceNr)
        {
            ThrowIfCleanedUp();
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            var serviceName = "unavailable";
            switch (aServiceInstanceNr)
            {
                case 1:
                    serviceName = "Spectrograph1";
                    break;
                case 2:
                    serviceName = "Spectrograph2";
                    break;
                case 3:
                    serviceName = "Spectrograph3";
                    break;
            }
            return Infos.KnownInstances.Count(aInfo => aInfo.ServiceName == serviceName) == 1;
        }

        /// <summary>
        /// Reports the HardwareOnline flag of the matching spectrograph instance, or false when no
        /// instance matches.
        /// </summary>
        public static async Task<bool> IsSpectrographServiceInstanceOnline(int aServiceInstanceNr)
        {
            ThrowIfCleanedUp();
            var Infos = await InstanceManager.Ask<ClientInstanceManagerActor.UpdateClientInstanceInfos>(new ClientInstanceManagerActor.UpdateClientInstanceInfos(1)).ConfigureAwait(false);
            var serviceName = "unavailable";
            switch (aServiceInstanceNr)
            {
                case 1:
                    serviceName = "Spectrograph1";
                    break;
                case 2:
                    serviceName = "Spectrograph2";
                    break;
                case 3:
                    serviceName = "Spectrograph3";
                    break;
            }
            var infoOrNull = Infos.KnownInstances.SingleOrNull(aInfo => aInfo.ServiceName == serviceName);
            if (infoOrNull == null)
                return (false);
            else
                return (infoOrNull.HardwareOnline);
        }

        /// <summary>
        /// Spectrograph counterpart of GetCCDClientHandle: the manager is asked for a spectrograph
        /// client actor, and the reply's hash code becomes the handle stored in
        /// SpectrographClientActors.
        /// </summary>
        public static async Task<int> GetSpectrographClientHandle(int aServiceInstanceNr, Guid aClientID)
        {
            ThrowIfCleanedUp();
            var getActorMessage = new ClientInstanceManagerActor.GetClientActor(aServiceInstanceNr, ClientInstanceManagerActor.GetClientActor.ClientActorType.SpectrographClient, aClientID);
            var serviceActorReference = await InstanceManager.Ask<ClientInstanceManagerActor.SpectroscopyClientActorInfo>(getActorMessage).ConfigureAwait(false);
            var copy = serviceActorReference.GetHashCode();
            SpectrographClientActors[copy] = serviceActorReference;
            return (copy);
        }

        /// <summary>
        /// Same release protocol as ReleaseCCDClientHandle, but the handle is checked against the
        /// spectrograph map only.
        /// </summary>
        public static async Task ReleaseSpectrographClientHandle(int aClientHandle)
        {
            ThrowIfCleanedUp();
            if (!SpectrographClientActors.ContainsKey(aClientHandle))
                throw (new InvalidClientHandleException(aClientHandle));
            var releaseMessage = new ClientInstanceManagerActor.ReleaseClientActor(SpectrographClientActors[aClientHandle]);
            var res = await InstanceManager.Ask(releaseMessage).ConfigureAwait(false);
            if (res is ClientInstanceManagerActor.ReleaseClientActor)
                return;
            else if (res is Exception e)
                throw (e);
            else
                throw (new UnexcpectedClientCallResultException(res));
        }

        /// <summary>
        /// Locks the calibration and movement interfaces of the handle's spectrograph client actor,
        /// with both asks outstanding together. If either reply is 0 or anything throws, both
        /// interfaces are unlocked and the unlock result is returned; otherwise the smaller lock
        /// reply is returned. Unlike in LockCameraInterfaces, failures here are not logged.
        /// </summary>
        public static async Task<int> LockSpectrographInterfaces(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var specCalibLock = new Lock<ISpectrographCalibration>();
            var moveSpecLock = new Lock<IMoveSpectrograph>();

            // Same {0} start value as in LockCameraInterfaces, so a skipped assignment counts as a
            // failed lock.
            IEnumerable<int> LockResults = new[] { 0 };

            var SpecCalibLock = ExecuteAtSpectrographClientActor(aClientHandle, specCalibLock);
            var MoveSpecLock = ExecuteAtSpectrographClientActor(aClientHandle, moveSpecLock);
            try
            {
                await Task.WhenAll(SpecCalibLock, MoveSpecLock).ConfigureAwait(false);
                LockResults = new[] { (int)SpecCalibLock.Result, (int)MoveSpecLock.Result };

            }
            catch
            {
            }

            //if one operation failed, we must clean up
            if (LockResults.Any(r => r == 0))
                return (await UnlockSpectrographInterfaces(aClientHandle).ConfigureAwait(false));
            else
                return (LockResults.Min());
        }

        /// <summary>
        /// Returns the smaller of the two unlock replies, or 0 when an ask fails or a reply is not
        /// an int.
        /// </summary>
        public static async Task<int> UnlockSpectrographInterfaces(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var specCalUnlock = new Unlock<ISpectrographCalibration>();
            var moveSpecUnlock = new Unlock<IMoveSpectrograph>();

            var SpecCalibUnlock = ExecuteAtSpectrographClientActor(aClientHandle, specCalUnlock);
            var MoveSpecUnlock = ExecuteAtSpectrographClientActor(aClientHandle, moveSpecUnlock);
            try
            {
                await Task.WhenAll(SpecCalibUnlock, MoveSpecUnlock).ConfigureAwait(false);
                return (new[] { (int)SpecCalibUnlock.Result, (int)MoveSpecUnlock.Result }.Min());

            }
            catch
            {
                return (0); //indicate bad execution. just return 0 here as an exception should only indicate that the client has alerady been cleaned up! :o)
            }

        }

        /// <summary>
        /// A PerformAsyncClientFunction delegate returns a Task, and the switch expects that Task
        /// as the reply and awaits it here, so service errors surface on this await. A fault
        /// carrying TimeoutException is unwrapped to the TimeoutException itself, and other
        /// exceptions from the task propagate unchanged.
        /// </summary>
        public static async Task<SpectrographTypeDescription> GetSpectrographDescription(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.GetSpectrographDescription());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                // The case matches only the exact generic Task type returned by the interface
                // method.
                case Task<SpectrographTypeDescription> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e)
                    {
                        throw e.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Same ask-then-await path as GetSpectrographDescription, for the installed gratings;
        /// GetCalibrationForGratingIndexAndWavelengthAtCCDPixel uses it to pick a grating by index.
        /// </summary>
        public static async Task<IEnumerable<Grating>> GetInstalledGratings(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.GetInstalledGratings());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<IEnumerable<Grating>> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e)
                    {
                        throw e.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Reads the current grating position through ISpectrographInfo, with the same timeout
        /// unwrapping.
        /// </summary>
        public static async Task<GratingPosition> GetCurrentPosition(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.GetCurrentPosition());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<GratingPosition> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e)
                    {
                        throw e.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Returns the spectrograph identifier string through the same ask-then-await path.
        /// </summary>
        public static async Task<string> GetIdentifier(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.GetIdentifier());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<string> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e)
                    {
                        throw e.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Passes the laser wavelength, captured by the delegate, to the certification check. The
        /// reply is matched directly as a bool here, with no Task case and no timeout unwrapping.
        /// </summary>
        public static async Task<bool> IsSpectrumCertified(int aClientHandle, double aLaserWavelength)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.IsCertified(aLaserWavelength));
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case bool i:
                    return i;
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// As in IsSpectrumCertified, the reply is matched directly as CertifiedSpectrumInformation
        /// rather than as a Task.
        /// </summary>
        public static async Task<CertifiedSpectrumInformation> GetCertifiedSpectrumInformation(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographInfo>((specInfo) =>
            {
                return (specInfo.GetCertificationInfo());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case CertifiedSpectrumInformation i:
                    return i;
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Moves the given grating to the given center wavelength and returns the position the
        /// service reports. Besides timeouts, a move-not-possible fault is unwrapped to its detail
        /// exception.
        /// </summary>
        public static async Task<GratingPosition> MoveGratingToPosition(int aClientHandle, GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographCalibration>((specCalib) =>
            {
                // The delegate receives the calibration interface and casts it to
                // IMoveSpectrograph, so the object the client actor passes in has to implement
                // both interfaces.
                return (((IMoveSpectrograph)specCalib).MoveGratingToPosition(aGratingNr, aCenterWavelength));
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<GratingPosition> i:
                    try
                    {
                        return await i.ConfigureAwait(false);
                    }
                    catch (FaultException<MoveToPositionNotPossibleException> e)
                    {
                        throw e.Detail;
                    }
                    catch (FaultException<TimeoutException> ex)
                    {
                        throw ex.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Returns the list of pixel wavelengths that the calibration interface reports for the
        /// current position; timeout faults and calibration faults are unwrapped to their detail
        /// exceptions.
        /// </summary>
        public static async Task<List<Wavelength>> GetPixelWavelengthsAtCurrentPosition(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographCalibration>((specCalib) =>
            {
                return (specCalib.GetPixelWavelengthsAtCurrentPosition());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<List<Wavelength>> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e1)
                    {
                        throw e1.Detail;
                    }
                    catch (FaultException<SpectrographCalibrationException> e2)
                    {
                        throw e2.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Returns the polynomial parameters that the calibration interface reports for the current
        /// position, with the same fault unwrapping as GetPixelWavelengthsAtCurrentPosition.
        /// </summary>
        public static async Task<double[]> GetPixelWavelengthsPolynomialParameterAtCurrentPosition(int aClientHandle)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographCalibration>((specCalib) =>
            {
                return (specCalib.GetWavelengthPolynomialParametersAtCurrentPosition());
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<double[]> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e1)
                    {
                        throw e1.Detail;
                    }
                    catch (FaultException<SpectrographCalibrationException> e2)
                    {
                        throw e2.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Makes three spectrograph requests in sequence. It loads the installed gratings, asks for
        /// the grating position that puts the given wavelength on the given pixel, and then asks
        /// for the pixel wavelengths at that position. The guard against cleanup runs inside the
        /// first call.
        /// </summary>
        public static async Task<List<Wavelength>> GetCalibrationForGratingIndexAndWavelengthAtCCDPixel(int aClientHandle, int GratingIndex, double Wavelength, double Pixel)
        {
            var installedGratings = await GetInstalledGratings(aClientHandle).ConfigureAwait(false);
            // The index is zero-based and must fall within the gratings list; for example, with
            // two installed gratings only 0 and 1 pass, and 2 throws InvalidGratingIndexException.
            if (GratingIndex < 0 || GratingIndex >= installedGratings.Count())
                throw new InvalidGratingIndexException($"{GratingIndex} is not valid for {installedGratings.Count()} installed Gratings");

            var selectedGrating = installedGratings.ElementAt(GratingIndex);

            // Math.Round rounds halves to the even neighbour by default, so 511.5 becomes 512 and
            // 512.5 also becomes 512.
            var gratingPos = await GetGratingPosition_ForWavelengthAtPixel(aClientHandle, new Wavelength(Wavelength), selectedGrating, (int)Math.Round(Pixel)).ConfigureAwait(false);

            return(await GetPixelWavelengthsForPosition(aClientHandle, gratingPos).ConfigureAwait(false));
        }

        /// <summary>
        /// Asks the calibration interface for the position at which the given grating places the
        /// given wavelength on the given pixel; timeout faults and calibration faults are unwrapped
        /// to their detail exceptions.
        /// </summary>
        private static async Task<GratingPosition> GetGratingPosition_ForWavelengthAtPixel(int aClientHandle, Wavelength aWavelength, Grating aGrating, int aPixel)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographCalibration>((specCalib) =>
            {
                return (specCalib.GetGratingPosition_ForWavelengthAtPixel(aWavelength, aGrating, aPixel));
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<GratingPosition> i:
                    try
                    {
                        return (await i);
                    }
                    catch (FaultException<TimeoutException> e1)
                    {
                        throw e1.Detail;
                    }
                    catch (FaultException<SpectrographCalibrationException> e2)
                    {
                        throw e2.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }

        /// <summary>
        /// Asks the calibration interface for the pixel wavelengths at an explicit grating
        /// position; the index-based public method calls it after it has worked out that position.
        /// </summary>
        private static async Task<List<Wavelength>> GetPixelWavelengthsForPosition(int aClientHandle, GratingPosition aPosition)
        {
            ThrowIfCleanedUp();
            var message = new PerformAsyncClientFunction<ISpectrographCalibration>((specCalib) =>
            {
                return (specCalib.GetPixelWavelengthsForPosition(aPosition));
            });
            var res = await ExecuteAtSpectrographClientActor(aClientHandle, message).ConfigureAwait(false);

            switch (res)
            {
                case Task<List<Wavelength>> i:
                    try
                    {
                        return await i.ConfigureAwait(false);

                    }
                    catch (FaultException<TimeoutException> e1)
                    {
                        throw e1.Detail;
                    }
                    catch (FaultException<SpectrographCalibrationException> e2)
                    {
                        throw e2.Detail;
                    }
                case InvalidClientHandleException e1:
                    throw e1;
                case ClientInstanceNotAvailableException e2:
                    throw e2;
                default:
                    throw new UnexcpectedClientCallResultException(res);
            }
        }


        /// <summary>
        /// Guards the public methods: once the actor system's termination task has run to
        /// completion, each guarded call throws ClientSingletonCleanedUpException. While
        /// termination is still in progress, the check passes.
        /// </summary>
        private static void ThrowIfCleanedUp()
        {
            if (actorSystem.WhenTerminated.Status == TaskStatus.RanToCompletion)
                throw new ClientSingletonCleanedUpException();
        }

        /// <summary>
        /// Looks the handle up and asks its client actor with the 100-second default timeout.
        /// Lookup failures come back as already faulted tasks rather than being thrown, so the lock
        /// methods can start all their asks and see every failure through Task.WhenAll.
        /// </summary>
        private static Task<object> ExecuteAtCCDClientActor(int aClientHandle, object aMessage)
        {
            if (!CCDClientActors.TryGetValue(aClientHandle, out var cameraActorInfo))
                return Task.FromException<object>(new InvalidClientHandleException(aClientHandle));
            // An info whose client actor is Nobody has no actor to run the message, so the call
            // fails with the stored instance number as not available.
            if (cameraActorInfo.ClientActor == ActorRefs.Nobody)
                return Task.FromException<object>(new ClientInstanceNotAvailableException(cameraActorInfo.ServiceInstanceNumber));

            return cameraActorInfo.ClientActor.Ask(aMessage);
        }
        /// <summary>
        /// Same lookup and ask as ExecuteAtCCDClientActor, using the spectrograph handle map.
        /// </summary>
        private static Task<object> ExecuteAtSpectrographClientActor(int aClientHandle, object aMessage)
        {
            if (!SpectrographClientActors.TryGetValue(aClientHandle, out var specCaptorActorInfo))
                return Task.FromException<object>(new InvalidClientHandleException(aClientHandle));
            if (specCaptorActorInfo.ClientActor == ActorRefs.Nobody)
                return Task.FromException<object>(new ClientInstanceNotAvailableException(specCaptorActorInfo.ServiceInstanceNumber));

            return specCaptorActorInfo.ClientActor.Ask(aMessage);
        }
    }
}
