/*
 * Forwards ISpectrographInfo queries to a remote WCF service. Unlike the other proxies here, it
 * takes no client id and adds no MutualExclusiveEndpointBehavior, so its channel uses only the
 * simple client binding. Each query goes through a policy that, on a CommunicationException,
 * aborts and rebuilds the channel and then repeats the query once.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using Polly;
using System.Collections.Generic;

namespace ElvoTra.SpectrographService.Contracts
{
    public class SpectrographInfo_WCFProxy : ClientBase<ISpectrographInfo>, ISpectrographInfo
    {
        private ISpectrographInfo MyChannel;
        private readonly Policy WCFCallPolicy;

        public SpectrographInfo_WCFProxy(string remoteAddress) :
            base(Base.WCF.WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(remoteAddress))
        {
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1, RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            (MyChannel as ICommunicationObject)?.Abort();
            // Each lambda reads MyChannel when invoked, so the repeated query uses this new
            // channel.
            MyChannel = ChannelFactory.CreateChannel();
        }

        Task<GratingPosition> ISpectrographInfo.GetCurrentPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCurrentPosition());
        }

        Task<string> ISpectrographInfo.GetIdentifier()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetIdentifier());
        }

        Task<IEnumerable<Grating>> ISpectrographInfo.GetInstalledGratings()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetInstalledGratings());
        }

        Task<SpectrographTypeDescription> ISpectrographInfo.GetSpectrographDescription()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetSpectrographDescription());
        }

        /// <summary>
        /// IsCertified and GetCertificationInfo block, so their retry covers the whole exchange;
        /// the task-returning members are retried only on exceptions thrown while the call starts.
        /// </summary>
        bool ISpectrographInfo.IsCertified(double aLaserWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.IsCertified(aLaserWavelength));
        }

        CertifiedSpectrumInformation ISpectrographInfo.GetCertificationInfo()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCertificationInfo());
        }
    }
}
