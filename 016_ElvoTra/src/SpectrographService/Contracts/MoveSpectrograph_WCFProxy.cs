/*
 * Forwards IMoveSpectrograph calls to a remote WCF service over a channel from the ClientBase
 * factory, using the simple client binding and the client id attached as a
 * MutualExclusiveEndpointBehavior. Both members go through one policy that, on a
 * CommunicationException, aborts the channel, builds a new one and repeats the call once.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using Polly;
using ElvoTra.SpectrographMath;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectrographService.Contracts
{
    public class MoveSpectrograph_WCFProxy : ClientBase<IMoveSpectrograph>, IMoveSpectrograph
    {
        private IMoveSpectrograph MyChannel;
        private readonly Policy WCFCallPolicy;

        public MoveSpectrograph_WCFProxy(string remoteAddress, Guid ClientId) :
            base(Base.WCF.WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(remoteAddress))
        {
            ChannelFactory.Endpoint.EndpointBehaviors.Add(new MutualExclusiveEndpointBehavior(ClientId));
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1, RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            (MyChannel as ICommunicationObject)?.Abort();
            MyChannel = ChannelFactory.CreateChannel();
        }

        Task<GratingPosition> IMoveSpectrograph.MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            // Only exceptions thrown while starting the move are retried; a fault that surfaces
            // later through the returned task reaches the caller as is.
            return WCFCallPolicy.Execute(() => MyChannel.MoveGratingToPosition(aGratingNr, aCenterWavelength));
        }

        Task IMoveSpectrograph.SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.SetStartupPosition(aStartupGrating, aStartupWavelength));
        }
    }
}
