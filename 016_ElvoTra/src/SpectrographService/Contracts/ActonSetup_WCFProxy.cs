/*
 * Forwards each IActonSetup and ISpectrographInfo call to a remote WCF service through a channel
 * from the ClientBase factory. The binding is passed through WithTimeout with two minutes, and an
 * endpoint behavior carries the client id. Every member runs its call through one shared retry
 * policy: on a CommunicationException the channel is aborted and rebuilt, and the call is made
 * once more.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using Polly;
using System.Collections.Generic;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectrographService.Contracts
{
    public class ActonSetup_WCFProxy : ClientBase<IActonSetup>, IActonSetup
    {
        private IActonSetup MyChannel;
        private readonly Policy WCFCallPolicy;

        public ActonSetup_WCFProxy(string remoteAddress, Guid ClientId) :
            base(Base.WCF.WCFBindingsHelper.WithTimeout(Base.WCF.WCFBindingsHelper.GetSimpleClientBinding(), TimeSpan.FromMinutes(2)),
                new EndpointAddress(remoteAddress))
        {
            ChannelFactory.Endpoint.EndpointBehaviors.Add(new MutualExclusiveEndpointBehavior(ClientId));
            // One retry only: a second CommunicationException, or any other exception type, goes
            // straight to the caller.
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1, RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            (MyChannel as ICommunicationObject)?.Abort();
            // Abort drops the faulted channel without a graceful close. The lambdas read MyChannel
            // on each attempt, so the retry uses this new channel.
            MyChannel = ChannelFactory.CreateChannel();
        }

        Task<SpectrographTypeDescription> ISpectrographInfo.GetSpectrographDescription()
        {
            // For task-returning members the policy sees only exceptions thrown while the call
            // starts, not faults that arrive later through the returned task.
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

        bool ISpectrographInfo.IsCertified(double aLaserWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.IsCertified(aLaserWavelength));
        }

        CertifiedSpectrumInformation ISpectrographInfo.GetCertificationInfo()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCertificationInfo());
        }

        Task IActonSetup.RestartSpectrograph()
        {
            return WCFCallPolicy.Execute(() => MyChannel.RestartSpectrograph());
        }

        Task IActonSetup.WriteGratingValues(GratingNr gratingNumber, int aOffsetValue, int aGAdjustValue)
        {
            return WCFCallPolicy.Execute(() => MyChannel.WriteGratingValues(gratingNumber, aOffsetValue, aGAdjustValue));
        }
    }
}
