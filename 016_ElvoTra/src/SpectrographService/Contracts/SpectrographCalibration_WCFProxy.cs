/*
 * Forwards ISpectrographCalibration calls to a remote WCF service, including the info and move
 * members that interface brings in. The binding is passed through WithInfiniteTimeout before use.
 * As in the other proxies, the client id travels in a MutualExclusiveEndpointBehavior. Each member
 * runs through one shared policy that aborts and recreates the channel after a
 * CommunicationException and then tries once more. Some members return tasks and some block, which
 * changes how much of the call the retry covers.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Diagnostics.CodeAnalysis;
using Polly;
using ElvoTra.SpectrographMath;
using ElvoTra.Base.WCF;
using System.Collections.Generic;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectrographService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class SpectrographCalibration_WCFProxy : ClientBase<ISpectrographCalibration>, ISpectrographCalibration
    {
        private ISpectrographCalibration MyChannel;
        private readonly Policy WCFCallPolicy;

        public SpectrographCalibration_WCFProxy(string remoteAddress, Guid ClientId) :
            base(WCFBindingsHelper.WithInfiniteTimeout(WCFBindingsHelper.GetSimpleClientBinding()),
                new EndpointAddress(remoteAddress))
        {
            ChannelFactory.Endpoint.EndpointBehaviors.Add(new MutualExclusiveEndpointBehavior(ClientId));
            // Retry(1, ...) gives exactly one extra attempt after a CommunicationException; the
            // policy does not catch other exception types.
            WCFCallPolicy = Policy.Handle<CommunicationException>().Retry(1, RecreateWCFChannel);
            MyChannel = ChannelFactory.CreateChannel();
        }

        /// <summary>
        /// Runs before the retry: Abort discards the faulted channel at once, and the replacement
        /// goes into MyChannel, which every lambda reads when it executes.
        /// </summary>
        private void RecreateWCFChannel(Exception e, int retryCount)
        {
            (MyChannel as ICommunicationObject)?.Abort();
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
        /// Synchronous: the retry covers the full request and reply.
        /// </summary>
        bool ISpectrographInfo.IsCertified(double aLaserWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.IsCertified(aLaserWavelength));
        }

        CertifiedSpectrumInformation ISpectrographInfo.GetCertificationInfo()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCertificationInfo());
        }

        Task<GratingPosition> ISpectrographCalibration.GetGratingPosition_ForWavelengthAtPixel(Wavelength aWavelength, Grating aGrating, double aPixel)
        {
            // Task-returning calls are retried only if the exception is thrown while the call is
            // started; the policy does not see faults carried by the returned task.
            return WCFCallPolicy.Execute(() => MyChannel.GetGratingPosition_ForWavelengthAtPixel(aWavelength, aGrating, aPixel));
        }

        Task<double> ISpectrographCalibration.GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelOfWavelengthAtCurrentPosition(aWavelength));
        }

        double[] ISpectrographCalibration.GetPixelWavelengthsAtCurrentPositionSync()
        {
            // Blocking counterpart of GetPixelWavelengthsAtCurrentPosition; because it is
            // synchronous, a failure at any point of the exchange triggers the single retry.
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelWavelengthsAtCurrentPositionSync());
        }

        Task<double> ISpectrographCalibration.GetPixelOfWavelengthForPosition(Wavelength aWavelength, GratingPosition aPosition)
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelOfWavelengthForPosition(aWavelength, aPosition));
        }

        Task<List<Wavelength>> ISpectrographCalibration.GetPixelWavelengthsAtCurrentPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelWavelengthsAtCurrentPosition());
        }

        Task<double[]> ISpectrographCalibration.GetWavelengthPolynomialParametersAtCurrentPosition()
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetWavelengthPolynomialParametersAtCurrentPosition());
        }

        Task<List<Wavelength>> ISpectrographCalibration.GetPixelWavelengthsForPosition(GratingPosition aPosition)
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetPixelWavelengthsForPosition(aPosition));
        }

        Task<GratingPosition> IMoveSpectrograph.MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            // A retried move is sent to the service again with the same grating and wavelength.
            return WCFCallPolicy.Execute(() => MyChannel.MoveGratingToPosition(aGratingNr, aCenterWavelength));
        }

        Task IMoveSpectrograph.SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength)
        {
            return WCFCallPolicy.Execute(() => MyChannel.SetStartupPosition(aStartupGrating, aStartupWavelength));
        }

        Task<CalibrationRelevantParametersBase> ISpectrographCalibration.GetCalibrationRelevantParameters(Grating aGrating)
        {
            return WCFCallPolicy.Execute(() => MyChannel.GetCalibrationRelevantParameters(aGrating));
        }

        Task ISpectrographCalibration.UpdateGratingCalibrationsFromCalibrationStore()
        {
            return WCFCallPolicy.Execute(() => MyChannel.UpdateGratingCalibrationsFromCalibrationStore());
        }
    }
}
