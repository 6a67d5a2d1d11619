/*
 * Creates client proxies for one spectrograph's WCF endpoints and supplies in-process dummies for
 * use without the service. The WCF factory builds each endpoint address from the allowed binding
 * scheme, a localhost service path, the name StaticServiceStrings gives for the spectrograph
 * number, and an endpoint suffix, then passes it to the matching proxy. CloseProxy is the
 * counterpart that shuts such a proxy down. The dummy UHTS setup proxy keeps a grating list and a
 * current position in memory, simulates moves with delays, and returns fixed zero-like values for
 * hardware-only calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.WCF;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrumGeneration;


namespace ElvoTra.SpectrographService.Contracts
{
    public class Spectrograph_WCFProxyFactory : ISpectrographProxyFactory
    {
        /// <summary>
        /// Null is accepted and ignored. A CommunicationException from Close means the channel
        /// could not shut down gracefully, so Abort tears it down locally. Any exception from Abort
        /// is swallowed. Exception types other than CommunicationException thrown by Close are not
        /// caught and reach the caller.
        /// </summary>
        void ISpectrographProxyFactory.CloseProxy(ICommunicationObject aProxy)
        {
            if(aProxy == null)
                return;
            try
            {
                aProxy.Close();
            } 
            catch (CommunicationException _)
            {
                // If the server is down or some other communication issue prevents us from properly closing the proxy:
                try
                {
                    aProxy.Abort();
                } catch {}
            }
        }

        IActonSetup ISpectrographProxyFactory.CreateActonSetupProxy(int SpectrographNumber, Guid ClientId)
        {
            // Every Create method builds its address the same way: scheme +
            // "://localhost/witecinstrumentationservice/" + service name + suffix. Only the suffix
            // differs, so each suffix must match the path the service hosts for that contract.
            var remoteAddress = WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/actonsetup";
            return new ActonSetup_WCFProxy(remoteAddress, ClientId);
        }

        IUHTSSetup ISpectrographProxyFactory.CreateUHTSSetupProxy(int SpectrographNumber, Guid ClientId)
        {
            string? remoteAddress = WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/uhtssetup";
            return new UHTSSetup_WCFProxy(remoteAddress, ClientId);
        }

        ISpectrographCalibration ISpectrographProxyFactory.CreateSpectrographCalibrationProxy(int SpectrographNumber, Guid ClientId)
        {
            var remoteAddress = WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/spectrographcalibration";
            return new SpectrographCalibration_WCFProxy(remoteAddress, ClientId);
        }

        IInterfaceManagement ISpectrographProxyFactory.CreateInterfaceManagementProxy(int SpectrographNumber, IQueryInterfaceUsage aCallbackObj)
        {
            string remoteAddress = WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/MutexInterfaceManagement";

            // This proxy gets no ClientId. Instead it is given aCallbackObj together with the
            // plain simple client binding and the endpoint address.
            return new MutuallyExclusiveInterfacesManagement_ClientProxy(aCallbackObj, WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(remoteAddress));
        }

        ISpectrographInfo ISpectrographProxyFactory.CreateSpectrographInfoProxy(int SpectrographNumber)
        {
            // Apart from the interface-management proxy, this is the only proxy created without a
            // ClientId.
            return new SpectrographInfo_WCFProxy(remoteAddress: WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/SpectrographInfo");
        }

        IMoveSpectrograph ISpectrographProxyFactory.CreateMoveSpectrographProxy(int SpectrographNumber, Guid ClientId)
        {
            return new MoveSpectrograph_WCFProxy(WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/MoveSpectrograph", ClientId);
        }

        ICertifiedSpectrum ISpectrographProxyFactory.CreateCertifiedSpectrumProxy(int SpectrographNumber, Guid ClientId)
        {
            return new CertifiedSpectrum_WCFProxy(WCFBindingsHelper.AllowedBindingScheme + @"://localhost/witecinstrumentationservice/" + StaticServiceStrings.SpectrographServiceName(SpectrographNumber) + @"/CertifiedSpectrum", ClientId);
        }
    }

    [ExcludeFromCodeCoverage]
    public class UHTSSetup_DummyProxy : IUHTSSetup
    {
        /// <summary>
        /// Readonly and set to One, so every move starts from grating One as its fallback, not from
        /// the grating the previous move selected.
        /// </summary>
        private readonly GratingNr currentGratingNumber;
        private GratingPosition currentPosition;
        /// <summary>
        /// Three gratings numbered One to Three on turret One, with the values 150, 600 and 2400.
        /// WriteGratingsList replaces the whole list.
        /// </summary>
        private IReadOnlyList<Grating> gratings = new [] {
            new Grating(GratingType.Grating, GratingNr.One, 150, "BLZ 500 nm", TurretNr.One), 
            new Grating(GratingType.Grating, GratingNr.Two, 600, "BLZ 500 nm", TurretNr.One), 
            new Grating(GratingType.Grating, GratingNr.Three, 2400, "BLZ 500 nm", TurretNr.One) 
        }.ToList().AsReadOnly();

        public UHTSSetup_DummyProxy()
        {
            currentGratingNumber = GratingNr.One;
            currentPosition = new GratingPosition(gratings.First(), new SpectrographPosition(new Wavelength(0)));
        }

        Task<SpectrographTypeDescription> ISpectrographInfo.GetSpectrographDescription()
        {
            return Task.FromResult(
                new SpectrographTypeDescription(
                    new[]{ SpectrographCapabilities.CanMoveGrating },
                    "ElvoTra", 
                    "UHTS300M",
                    "UHTS300M"
                )
            );
        }

        Task<IEnumerable<Grating>> ISpectrographInfo.GetInstalledGratings()
        {
            return Task.FromResult(gratings.AsEnumerable());
        }

        Task<GratingPosition> ISpectrographInfo.GetCurrentPosition()
        {
            return Task.FromResult(currentPosition);
        }

        Task<string> ISpectrographInfo.GetIdentifier()
        {
            return Task.FromResult("Dummy xyz");
        }

        /// <summary>
        /// Always reports uncertified, and the certification info is the zero/empty value from the
        /// parameterless constructor.
        /// </summary>
        bool ISpectrographInfo.IsCertified(double aLaserWavelength) => false;

        CertifiedSpectrumInformation ISpectrographInfo.GetCertificationInfo() => new CertifiedSpectrumInformation();

        Task<UHTSDefaults> IUHTSSetup.GetUHTSDefaults()
        {
            return Task.FromResult(UHTSDefaults.EmptyDefaults);
        }

        async Task IUHTSSetup.MoveTurretStepwise(int nrOfSteps)
        {
            // Waits one millisecond per hundred steps, rounded down by integer division. For
            // example, 250 or -250 steps wait 2 ms, and 99 steps wait 0 ms. Math.Abs throws
            // OverflowException for int.MinValue.
            await Task.Delay((int)Math.Abs(nrOfSteps) / 100); // dummy
        }

        Task IUHTSSetup.SetZeroPosition()
        {
            // not testable without hardware
            return Task.FromResult(0);
        }

        async Task IUHTSSetup.MoveToZeroPosition()
        {
            await Task.Delay(500); // dummy
        }

        Task IUHTSSetup.WriteGratingsList(List<UHTSGratingEEPROMData> newGratingsList)
        {
            // Rebuilds the list from the EEPROM records. The 0-based index becomes a 1-based
            // grating number (index 2 gives 3), the grating constant is cast to int, and the blaze
            // wavelength formatted with "f3" becomes the text; every entry goes on turret One. The
            // new list can hold fewer than three gratings or lack number One, which affects
            // GetGratingEEPROMDatas and MoveGratingToPosition.
            gratings = newGratingsList.Select(g => new Grating(GratingType.Grating, Grating.GratingNumberFromIntBased1((int)g.GratingIndex0Based + 1), (int)g.GratingConstant, g.BlazeWavelength.ToStringInvariant("f3"), TurretNr.One)).ToList().AsReadOnly();
            return Task.FromResult(0);
        }

        Task<UHTSGratingEEPROMData[]> IUHTSSetup.GetGratingEEPROMDatas(List<int> GratingMemoryIndices)
        {
            var list = new List<UHTSGratingEEPROMData>();
            foreach (int memIndex in GratingMemoryIndices)
            {
                // Only indices 0 to 2 are answered; others are skipped silently, so [0, 5, 2]
                // yields two records. An index inside that range still throws if WriteGratingsList
                // left fewer gratings.
                if (memIndex is < 0 or > 2)
                    continue;
                // Besides the index and the grating's GroovesPerMM, each record gets the fixed
                // values 0 and 500.
                list.Add(new UHTSGratingEEPROMData(memIndex, 0, gratings[memIndex].GroovesPerMM, 500));
            }

            return Task.FromResult(list.ToArray());
        }

        Task IUHTSSetup.WriteUHTSDefaults(UHTSDefaults newDefaults, bool eraseEEPROMBeforeWrite)
        {
            return Task.FromResult(0);
        }

        Task<FindHomePositionStatus?> IUHTSSetup.FindHardwareHomePosition_OrNULL()
        {
            return Task.FromResult(new FindHomePositionStatus(seekResult: 0, seekStatusValue: 1));
        }

        Task<UHTSTIMOffsets?> IUHTSSetup.GetTIMOffsets_OrNULL()
        {
            return Task.FromResult(new UHTSTIMOffsets(0, 0));
        }

        Task<UHTSTIMOffsets?> IUHTSSetup.StoreCurrentTIMOffset_OrNULL()
        {
            return Task.FromResult(new UHTSTIMOffsets(0, 0));
        }

        async Task<GratingPosition> IMoveSpectrograph.MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            // The 2-second delay runs before any lookup, so even an unknown grating number takes
            // that long.
            await Task.Delay(TimeSpan.FromSeconds(2));  // simulate that a grating change takes a while
            // Single throws InvalidOperationException when no grating, or more than one, carries
            // currentGratingNumber, which can happen after WriteGratingsList.
            var currentGrating = gratings.Single(g => g.GratingNumber == currentGratingNumber);

            // Switches only when exactly one grating has the requested number. Otherwise the
            // fallback grating is kept and only the wavelength changes. For example, requesting
            // Three after a list with just One and Two leaves grating One at the new wavelength.
            if (gratings.Count(g => g.GratingNumber == aGratingNr) == 1)
                currentGrating = gratings.Single(g => g.GratingNumber == aGratingNr);

            this.currentPosition = new GratingPosition(currentGrating, new SpectrographPosition(aCenterWavelength));
            return currentPosition;
        }

        Task IMoveSpectrograph.SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength)
        {
            return Task.FromResult(0);
        }


        Task<HarmonicDriveEncoderDiscProperties?> IUHTSSetup.GetRotationEncoderDiscProperties_OrNULL()
        {
            return Task.FromResult(
                new HarmonicDriveEncoderDiscProperties(radius_um: 0, gratingAngleCorrectionFactor: 0, stepsForFullRotation: 0, encoder_Start: 0, encoder_End: 0, encoderValue_GratingZero: 0)
            );
        }

        Task<UHTSEncoderDiscAnalysisResult> IUHTSSetup.AnalyzeRotationEncoderDisc()
        {
            return Task.FromResult(new UHTSEncoderDiscAnalysisResult());
        }

        Task IUHTSSetup.WriteRotationEncoderDiscProperties(HarmonicDriveEncoderDiscProperties discProperties)
        {
            return Task.CompletedTask;
        }

        void IUHTSSetup.Cancel_AnalyzeRotationEncoderDisc()
        {
            // not testable without hardware
        }

        Task<UHTSEncoderReading> IUHTSSetup.GetCurrentRotationEncoderReading()
        {
            return Task.FromResult(new UHTSEncoderReading(){ RawEncoderValue = 0, EncoderErrorState = 0 });
        }
    }

    /// <summary>
    /// Dummy InterfaceManger used for our test sequence dummies.
    /// </summary>
    public class InterfaceManagerDummy : IInterfaceManagement
    {
        void IInterfaceManagement.ReleaseInterface(string ContractName, string ContractNamespace, Guid ReservedGuid)
        {
        }

        /// <summary>
        /// Every reservation succeeds and release does nothing, so any number of clients can hold
        /// the same interface at once.
        /// </summary>
        bool IInterfaceManagement.ReserveInterface(string ContractName, string ContractNamespace, Guid ReservingGuid)
        {
            return true;
        }
    }

    public partial class Spectrograph_DummyFactory : ISpectrographProxyFactory
    {
        void ISpectrographProxyFactory.CloseProxy(ICommunicationObject aProxy)
        {
        }

        IInterfaceManagement ISpectrographProxyFactory.CreateInterfaceManagementProxy(int SpectrographNumber, IQueryInterfaceUsage aCallbackObj)
        {
            return new InterfaceManagerDummy();
        }

        IUHTSSetup ISpectrographProxyFactory.CreateUHTSSetupProxy(int SpectrographNumber, Guid clientId)
        {
            // Each call returns a fresh dummy, so grating lists and positions are not shared
            // between proxies from this factory.
            return new UHTSSetup_DummyProxy();
        }
    }
}
