/*
 * Creates client proxies for the spectrograph service contracts, each selected by spectrograph
 * number; most also take a client Guid, and CloseProxy accepts a proxy as an ICommunicationObject.
 */
using System;
using System.ServiceModel;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectrographService.Contracts
{
    public interface ISpectrographProxyFactory
    {
        /// <summary>
        /// Takes a callback object instead of a client Guid.
        /// </summary>
        IInterfaceManagement CreateInterfaceManagementProxy(int SpectrographNumber, IQueryInterfaceUsage aCallbackObj);        
        IUHTSSetup CreateUHTSSetupProxy(int SpectrographNumber, Guid ClientId);
        IActonSetup CreateActonSetupProxy(int SpectrographNumber, Guid ClientId);
        ISpectrographCalibration CreateSpectrographCalibrationProxy(int SpectrographNumber, Guid ClientId);
        /// <summary>
        /// Needs no client Guid.
        /// </summary>
        ISpectrographInfo CreateSpectrographInfoProxy(int SpectrographNumber);
        IMoveSpectrograph CreateMoveSpectrographProxy(int SpectrographNumber, Guid ClientId);
        ICertifiedSpectrum CreateCertifiedSpectrumProxy(int SpectrographNumber, Guid ClientId);
        void CloseProxy(ICommunicationObject aProxy);
    }
}
