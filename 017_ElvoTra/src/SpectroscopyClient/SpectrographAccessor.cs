/*
 * Reserves a spectrograph's service interfaces for one client and exposes proxies for them. Create
 * first checks that the service instance is online. The private constructor then reserves the
 * calibration and move interfaces, reads the type description and identifier, reserves and opens
 * the certified-spectrum interface and at most one setup interface according to the capabilities,
 * and classifies the device. If any step throws, the constructor calls Dispose, which releases
 * what was reserved and closes the proxies, the interface management proxy last. The instance
 * itself is the callback target for the interface management service.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    [CallbackBehavior(UseSynchronizationContext = false)]
    //sync context in callback cause crash when sonstructor runs on ui thread 
    public class SpectrographAccessor : IQueryInterfaceUsage, IDisposable
    {
        public readonly SpectrographTypeDescription TypeDescription;

        public readonly string SpectrographIdentifier;

        public readonly ICertifiedSpectrum CertifiedSpectrum;
        public readonly bool HasCertifiedSpectrumSupport;
        private readonly bool iCertifiedSpectrumLocked;

        public readonly ISpectrographCalibration CalibrationProxy;
        
        public readonly IUHTSSetup UHTSSetup;
        public readonly IActonSetup ActonSetup;
        
        public readonly bool CanMoveGrating;
        public readonly ElvoTraType Type;
        public readonly int SpectrographNumberBased1;
        /// <summary>
        /// Set only for devices with the UHTS setup capability; it then also stands in for
        /// CalibrationProxy and UHTSSetup.
        /// </summary>
        public readonly UHTSStepsTracker UHTSStepTracker;


        private readonly IInterfaceManagement interfaceMgntProxy;
        /// <summary>
        /// These flags record which reservations succeeded, so Dispose releases only those.
        /// </summary>
        private readonly bool iSpectrographCalibrationLocked;
        private readonly bool iMoveSpectrographLocked;
        private readonly Guid clientGUID;

        public class SpectrographNotLockableException : Exception
        {
            public SpectrographNotLockableException(string message) : base(message) { }
        }

        public class SpectrographNotAvailableException : Exception
        {
            public SpectrographNotAvailableException(string aMessage)
                : base(aMessage)
            { }
        }

        /// <summary>
        /// Turns the two reservation exceptions into their message for display; any other exception
        /// goes to ThrowExceptionKeepStackTrace, and the empty string is returned only if that call
        /// returns.
        /// </summary>
        public static string GetLockingExceptionOrThrow(Exception e)
        {
            if (e is SpectrographNotLockableException || e is SpectrographNotAvailableException)
            {
                return e.Message;
            }
            
            ElvoTraExceptionHelper.ThrowExceptionKeepStackTrace(e);
            return "";
        }

        /// <summary>
        /// Each call uses a fresh client Guid; reservation and availability errors show a dialog
        /// and return null, while other exceptions are rethrown from inside the catch block and
        /// reach the caller.
        /// </summary>
        public static async Task<SpectrographAccessor> CreateOrShowError(int aSpecNumber)
        {
            try
            {
                return await Create(Guid.NewGuid(), aSpecNumber);
            }
            catch (Exception e)
            {
                DialogHelper.ShowError(GetLockingExceptionOrThrow(e), "ElvoTra Error");
                return null;
            }
        }

        /// <summary>
        /// The online check is awaited first; the constructor itself runs synchronously and blocks
        /// on its service calls.
        /// </summary>
        public static async Task<SpectrographAccessor> Create(Guid aClientGUID, int aSpectrographNumberBased1)
        {
            await throwIfSpectrographNotOnline(aSpectrographNumberBased1);
            return new SpectrographAccessor(aClientGUID, aSpectrographNumberBased1);
        }

        private static async Task throwIfSpectrographNotOnline(int aSpectrographNumberBased1)
        {
            var isOnline = await SpectroscopyClientSingleton.IsSpectrographServiceInstanceOnline(aSpectrographNumberBased1);
            if (!isOnline)
            {
                throw new SpectrographNotAvailableException("Spectrograph " + aSpectrographNumberBased1 + " is not ready");
            }
        }

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor body runs and when
        /// Dispose is called from the constructor's catch.
        /// </summary>
        readonly ISpectrographProxyFactory spectrographFactory = new Spectrograph_WCFProxyFactory();
        
        private SpectrographAccessor(Guid aClientGUID, int aSpectrographNumberBased1)
        {
            SpectrographNumberBased1 = aSpectrographNumberBased1;
            clientGUID = aClientGUID;

            try
            {
                // Passing this makes the instance the callback object for the interface management
                // service.
                interfaceMgntProxy = spectrographFactory.CreateInterfaceManagementProxy(SpectrographNumberBased1, this);
                CalibrationProxy = spectrographFactory.CreateSpectrographCalibrationProxy(SpectrographNumberBased1, clientGUID);

                // The calibration interface is reserved before the move interface; when the move
                // reservation fails, the catch below still releases the calibration reservation.
                iSpectrographCalibrationLocked = interfaceMgntProxy.ReserveInterface(nameof(ISpectrographCalibration), 
                    typeof(ISpectrographCalibration).Namespace, aClientGUID);
                if (!iSpectrographCalibrationLocked)
                {
                    throwNotLockable(nameof(ISpectrographCalibration));
                }

                iMoveSpectrographLocked = interfaceMgntProxy.ReserveInterface(nameof(IMoveSpectrograph), 
                    typeof(IMoveSpectrograph).Namespace, aClientGUID);
                if (!iMoveSpectrographLocked)
                {
                    throwNotLockable(nameof(IMoveSpectrograph));
                }
                
                // GetResult blocks the calling thread until the service answers.
                TypeDescription = CalibrationProxy.GetSpectrographDescription().GetAwaiter().GetResult();
                
                SpectrographIdentifier = CalibrationProxy.GetIdentifier().GetAwaiter().GetResult();

                CanMoveGrating = TypeDescription.Capabilities.Contains(SpectrographCapabilities.CanMoveGrating);

                var isActon = TypeDescription.Capabilities.Contains(SpectrographCapabilities.HasActonSetup);
                var isUhts = TypeDescription.Capabilities.Contains(SpectrographCapabilities.HasUHTSSetup);

                HasCertifiedSpectrumSupport = TypeDescription.Capabilities.Contains(SpectrographCapabilities.HasCertifiedSpectrumLogic);

                // The certified-spectrum proxy is created only after its interface is reserved, so
                // Dispose can tie closing it to the lock flag.
                if (HasCertifiedSpectrumSupport)
                {
                    iCertifiedSpectrumLocked = interfaceMgntProxy.ReserveInterface(nameof(ICertifiedSpectrum), 
                        typeof(ICertifiedSpectrum).Namespace, aClientGUID);
                    if (!iCertifiedSpectrumLocked)
                    {
                        throwNotLockable(nameof(ICertifiedSpectrum));
                    }

                    CertifiedSpectrum = spectrographFactory.CreateCertifiedSpectrumProxy(SpectrographNumberBased1, clientGUID);
                }


                // The Acton check comes first, so a device reporting both setup capabilities is
                // treated as Acton and only IActonSetup is reserved.
                if (isActon)
                {
                    var lockedActonInterface = interfaceMgntProxy.ReserveInterface(
                        nameof(IActonSetup),
                        typeof(IActonSetup).Namespace,
                        aClientGUID);

                    if (!lockedActonInterface)
                    {
                        throwNotLockable(nameof(IActonSetup));
                    }

                    ActonSetup = spectrographFactory.CreateActonSetupProxy(SpectrographNumberBased1, clientGUID);

                    Type = ElvoTraType.Acton;
                }
                else if(isUhts)
                {
                    var lockedUHTSInterface = interfaceMgntProxy.ReserveInterface(
                        nameof(IUHTSSetup),
                        typeof(IUHTSSetup).Namespace,
                        aClientGUID);

                    if (!lockedUHTSInterface)
                    {
                        throwNotLockable(nameof(IUHTSSetup));
                    }

                    UHTSSetup = spectrographFactory.CreateUHTSSetupProxy(SpectrographNumberBased1, clientGUID);

                    // The tracker wraps both proxies and replaces them, so callers of
                    // CalibrationProxy and UHTSSetup go through it.
                    UHTSStepTracker = new UHTSStepsTracker(CalibrationProxy, UHTSSetup);
                    CalibrationProxy = UHTSStepTracker;
                    UHTSSetup = UHTSStepTracker;

                    Type = ElvoTraType.UHTS;
                }
                else if (CanMoveGrating)
                {
                    if (TypeDescription.SpectrographType.ContainsIgnoreCase("uhts"))
                    {
                        Type = ElvoTraType.UHTS;
                    }
                    else
                    {
                        //A550, A750, N550
                        Type = ElvoTraType.Acton;
                    }
                }
                else
                {
                    Type = ElvoTraType.Fixed;
                }
            }
            catch
            {
                // Dispose runs on a partly built object here and relies on the lock flags and null
                // checks to skip what was never set up; the original exception is then rethrown.
                this.Dispose();
                throw;
            }
        }
        
        private void throwNotLockable(string aInterfaceName)
        {
            throw new SpectrographNotLockableException("Spectrograph " + SpectrographNumberBased1 + " is in use (Can't lock " + aInterfaceName + ")");
        }

        /// <summary>
        /// Releases go through interfaceMgntProxy, which is closed last, and the null-conditional
        /// covers a constructor that failed before that proxy existed; each setup interface is
        /// released only when its proxy field is set, which happens only after its reservation
        /// succeeded.
        /// </summary>
        public void Dispose()
        {
            if(iMoveSpectrographLocked)
                interfaceMgntProxy?.ReleaseInterface(nameof(IMoveSpectrograph), typeof(IMoveSpectrograph).Namespace, clientGUID);
            if (iSpectrographCalibrationLocked)
                interfaceMgntProxy?.ReleaseInterface(nameof(ISpectrographCalibration), typeof(ISpectrographCalibration).Namespace, clientGUID);
            spectrographFactory?.CloseProxy(CalibrationProxy as ICommunicationObject);
            
            if (iCertifiedSpectrumLocked)
            {
                interfaceMgntProxy?.ReleaseInterface(nameof(ICertifiedSpectrum), typeof(ICertifiedSpectrum).Namespace, clientGUID);
                spectrographFactory?.CloseProxy(CertifiedSpectrum as ICommunicationObject);
            }

            if (ActonSetup != null)
            {
                interfaceMgntProxy?.ReleaseInterface(nameof(IActonSetup), typeof(IActonSetup).Namespace, clientGUID);
                spectrographFactory?.CloseProxy(ActonSetup as ICommunicationObject);
            }

            if (UHTSSetup != null)
            {
                interfaceMgntProxy?.ReleaseInterface(nameof(IUHTSSetup), typeof(IUHTSSetup).Namespace, clientGUID);
                spectrographFactory?.CloseProxy(UHTSSetup as ICommunicationObject);
            }
            spectrographFactory?.CloseProxy(interfaceMgntProxy as ICommunicationObject);
            UHTSStepTracker?.Dispose();
        }

        public enum ElvoTraType
        {
            Acton,
            UHTS,
            Fixed,
        }
        

        /// <summary>
        /// The callback is accepted and does nothing.
        /// </summary>
        void IQueryInterfaceUsage.PingOfLife(string ContractName, string ContractNamespace) { }
    }
}
