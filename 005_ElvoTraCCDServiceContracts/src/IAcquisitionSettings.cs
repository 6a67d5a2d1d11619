/*
 * Declares the WCF operations for writing and reading acquisition settings, either one named
 * setting as strings or all at once. Each FaultContract names a fault type the service may report
 * to the client for that operation.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace ElvoTra.CCDService.Contracts {

    [ServiceContract(Namespace = "ElvoTra.CCDService.Contracts", Name = "IAcquisitionSettings")]
    public interface IAcquisitionSettings {

        [OperationContract]
        [FaultContract(typeof(AcquisitionHardwareNotAvailableException))]
        [FaultContract(typeof(UnknownAcquisitionSettingException))]
        [FaultContract(typeof(InvalidAcquisitionSettingTypeException))]
        void SetSingleAcquisitionSetting(string aSetting, string aValue);


        /// <summary>
        /// Bulk counterpart of the single setter, taking the settings as a stream whose parse
        /// errors come back as ParsingSettingsStreamFailedException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AcquisitionHardwareNotAvailableException))]
        [FaultContract(typeof(ParsingSettingsStreamFailedException))]
        void SetAcquisitionSettings(Stream SettingsStream);

        [OperationContract]
        [FaultContract(typeof(UnknownAcquisitionSettingException))]
        [FaultContract(typeof(AcquisitionHardwareNotAvailableException))]
        AcquisitionSettingInfo GetSingleAcquisitionSetting(string aSetting);

        [OperationContract]
        [FaultContract(typeof(AcquisitionHardwareNotAvailableException))]
        IEnumerable<AcquisitionSettingInfo> GetAcquisitionSettings();

    }
}
