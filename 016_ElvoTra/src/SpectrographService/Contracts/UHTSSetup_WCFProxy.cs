/*
 * A client proxy for a spectrograph's UHTS setup endpoint that forwards every IUHTSSetup,
 * ISpectrographInfo and IMoveSpectrograph call over a channel it creates itself. The binding has a
 * five-minute timeout, and the endpoint carries a behavior built from the client id. Each call
 * runs through one Polly policy. When invoking the channel throws a CommunicationException, the
 * policy aborts the channel, creates a new one from the same factory, and repeats the call once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.Base.WCF;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrumGeneration;
using Polly;

namespace ElvoTra.SpectrographService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class UHTSSetup_WCFProxy : ClientBase<IUHTSSetup>, IUHTSSetup
    {
        /// <summary>
        /// RecreateWCFChannel replaces this field. Every call lambda reads the field when it runs,
        /// so the retry attempt goes through the new channel rather than the broken one.
        /// </summary>
        private IUHTSSetup MyChannel;
        private readonly Policy WCFCallPolicy;

        public UHTSSetup_WCFProxy(string remoteAddress, Guid ClientId) : base(binding: WCFBindingsHelper.WithTimeout(WCFBindingsHelper.GetSimpleClientBinding(), TimeSpan.FromMinutes(5)), remoteAddress: new EndpointAddress(remoteAddress))
        {
            // Added before CreateChannel because the factory applies endpoint behaviors when it
            // opens, and the first CreateChannel triggers that.
            base.ChannelFactory.Endpoint.EndpointBehaviors.Add(new MutualExclusiveEndpointBehavior(ClientId));
            // Retry(1) allows at most two attempts, and a second CommunicationException reaches
            // the caller. This is a synchronous Polly policy, so it sees only exceptions thrown
            // while the delegate runs; a fault that surfaces later in a returned Task is not
            // retried.
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1,RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        /// <summary>
        /// Uses Abort because a faulted channel cannot be closed gracefully. The ChannelFactory
        /// itself is kept and reused for the new channel.
        /// </summary>
        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            if (MyChannel is ICommunicationObject communicationObject)
                communicationObject.Abort();
            MyChannel = ChannelFactory.CreateChannel();
        }

        Task<SpectrographTypeDescription> ISpectrographInfo.GetSpectrographDescription()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetSpectrographDescription());
        }

        Task<IEnumerable<Grating>> ISpectrographInfo.GetInstalledGratings()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetInstalledGratings());
        }

        Task<GratingPosition> ISpectrographInfo.GetCurrentPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCurrentPosition());
        }

        Task<string> ISpectrographInfo.GetIdentifier()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetIdentifier());
        }

        /// <summary>
        /// Synchronous members such as this one, GetCertificationInfo and
        /// Cancel_AnalyzeRotationEncoderDisc return their result or error directly, so the retry
        /// covers the whole call.
        /// </summary>
        bool ISpectrographInfo.IsCertified(double aLaserWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.IsCertified(aLaserWavelength));
        }

        CertifiedSpectrumInformation ISpectrographInfo.GetCertificationInfo()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCertificationInfo());
        }

        Task<UHTSDefaults> IUHTSSetup.GetUHTSDefaults()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetUHTSDefaults());
        }

        Task IUHTSSetup.MoveTurretStepwise(int nrOfSteps)
        {
            return WCFCallPolicy.Execute(() => MyChannel.MoveTurretStepwise(nrOfSteps));
        }

        Task IUHTSSetup.SetZeroPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.SetZeroPosition());
        }

        Task IUHTSSetup.MoveToZeroPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.MoveToZeroPosition());
        }

        Task IUHTSSetup.WriteGratingsList(List<UHTSGratingEEPROMData> newGratingsList)
        {
            // The same list instance is handed to the channel again on a retry.
            return WCFCallPolicy.Execute(() => MyChannel.WriteGratingsList(newGratingsList));
        }

        Task<UHTSGratingEEPROMData[]> IUHTSSetup.GetGratingEEPROMDatas(List<int> GratingMemoryIndices)
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetGratingEEPROMDatas(GratingMemoryIndices));
        }

        Task IUHTSSetup.WriteUHTSDefaults(UHTSDefaults newDefaults, bool eraseEEPROMBeforeWrite)
        {
            return WCFCallPolicy.Execute(() => MyChannel.WriteUHTSDefaults(newDefaults, eraseEEPROMBeforeWrite));
        }

        Task<FindHomePositionStatus?> IUHTSSetup.FindHardwareHomePosition_OrNULL()
        {
            return WCFCallPolicy.Execute(() => MyChannel.FindHardwareHomePosition_OrNULL());
        }

        Task<UHTSTIMOffsets?> IUHTSSetup.GetTIMOffsets_OrNULL()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetTIMOffsets_OrNULL());
        }

        Task<UHTSTIMOffsets?> IUHTSSetup.StoreCurrentTIMOffset_OrNULL()
        {
            return WCFCallPolicy.Execute(() => MyChannel.StoreCurrentTIMOffset_OrNULL());
        }

        Task<GratingPosition> IMoveSpectrograph.MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.MoveGratingToPosition(aGratingNr, aCenterWavelength));
        }

        Task IMoveSpectrograph.SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength)
        {
            return WCFCallPolicy.Execute(() =>  MyChannel.SetStartupPosition(aStartupGrating, aStartupWavelength));
        }

        Task<HarmonicDriveEncoderDiscProperties?> IUHTSSetup.GetRotationEncoderDiscProperties_OrNULL()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetRotationEncoderDiscProperties_OrNULL());
        }

        Task IUHTSSetup.WriteRotationEncoderDiscProperties(HarmonicDriveEncoderDiscProperties discProperties)
        {
            return WCFCallPolicy.Execute(() => MyChannel.WriteRotationEncoderDiscProperties(discProperties));
        }

        Task<UHTSEncoderDiscAnalysisResult> IUHTSSetup.AnalyzeRotationEncoderDisc()
        {
            return WCFCallPolicy.Execute(() => MyChannel.AnalyzeRotationEncoderDisc());
        }

        void IUHTSSetup.Cancel_AnalyzeRotationEncoderDisc()
        {
            // Wrapped in a statement lambda so Execute takes the Action overload for this void
            // call.
            WCFCallPolicy.Execute(() => { MyChannel.Cancel_AnalyzeRotationEncoderDisc(); });
        }

        Task<UHTSEncoderReading> IUHTSSetup.GetCurrentRotationEncoderReading()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCurrentRotationEncoderReading());
        }
    }
}
