/*
 * Forwards ICertifiedSpectrum calls to a remote WCF service with the simple client binding, and
 * attaches the client id as a MutualExclusiveEndpointBehavior. Each call goes through a shared
 * policy that, after one CommunicationException, aborts and recreates the channel and makes the
 * call once more.
 */
using System;
using System.ServiceModel;
using System.Diagnostics.CodeAnalysis;
using Polly;
using ElvoTra.InstrumentationService.Contracts;
using System.Runtime.InteropServices;

namespace ElvoTra.SpectrographService.Contracts
{
	[ExcludeFromCodeCoverage]
    public class CertifiedSpectrum_WCFProxy : ClientBase<ICertifiedSpectrum>, ICertifiedSpectrum
    {
        private ICertifiedSpectrum MyChannel;
        private readonly Policy WCFCallPolicy;

        public CertifiedSpectrum_WCFProxy(string remoteAddress, Guid ClientId) :
            base(Base.WCF.WCFBindingsHelper.GetSimpleClientBinding(), new EndpointAddress(remoteAddress))
        {
            ChannelFactory.Endpoint.EndpointBehaviors.Add(new MutualExclusiveEndpointBehavior(ClientId));
            // Only CommunicationException triggers the retry; other exceptions pass through
            // unchanged.
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1, RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            (MyChannel as ICommunicationObject)?.Abort();
            // Later attempts read MyChannel afresh, so they use this channel; the aborted one is
            // not reused.
            MyChannel = ChannelFactory.CreateChannel();
        }

        bool ICertifiedSpectrum.IsCertifiedSpectrumPossible()
        {
            // These members are synchronous, so the retry covers the whole remote call, including
            // its reply.
            return WCFCallPolicy.Execute(() => MyChannel.IsCertifiedSpectrumPossible());
        }

        void ICertifiedSpectrum.DefineCertifiedSpectrum(double aSpectralShift_nm, double aLaserWavelength, string additionalInfo)
        {
            // Execute with an action: the void call is retried the same way, and no result is
            // passed back.
            WCFCallPolicy.Execute(() => MyChannel.DefineCertifiedSpectrum(aSpectralShift_nm, aLaserWavelength, additionalInfo));
        }

        void ICertifiedSpectrum.DeleteCertification()
        {
            WCFCallPolicy.Execute(() => MyChannel.DeleteCertification());
        }

        double[] ICertifiedSpectrum.GetPixelWavelengths_WithoutSpectralShift()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelWavelengths_WithoutSpectralShift());
        }

        double[] ICertifiedSpectrum.GetWavelengthPolynomialParameters_WithoutSpectralShift()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetWavelengthPolynomialParameters_WithoutSpectralShift());
        }
    }
}
