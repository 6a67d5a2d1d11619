/*
 * Data contracts that carry, over WCF, the hardware support libraries a server loaded and assembly
 * path and version pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace ElvoTra.InstrumentationService.Contracts
{
	[DataContract]
	public class SupportedHardwareInfo
	{
		[DataMember]
		public HardwareExtensionsLoadingState LoadingState;

		/// <summary>
		/// The initializers apply only to objects built with new. DataContractSerializer creates
		/// instances without running them, so a list missing from a message stays null.
		/// </summary>
		[DataMember]
		public List<HardwareSupportDLLInformation> SupportedHWInfos = new List<HardwareSupportDLLInformation>();
	}

	[Serializable]
	[DataContract]
	public class AssemblyInfos
	{
		[DataMember]
		public string AssemblyPath = string.Empty;

		[DataMember]
		public string AssemblyVersion = string.Empty;
	}

	[Serializable]
	[DataContract]
	[ExcludeFromCodeCoverage]
    public class HardwareSupportDLLInformation
	{
		[DataMember]
		public uint SupportedHardwareDeviceCount;

		[DataMember]
		public string DLLPath = string.Empty;

		[DataMember]
		public string DLLName = string.Empty;

		[DataMember]
		public string DLLVersion = string.Empty;

		[DataMember]
		public string HardwareClassDescription = string.Empty;

		[DataMember]
		public List<DeviceInstanceDescription> SupportedHardwareDeviceInformation = new List<DeviceInstanceDescription>();
	}
}
