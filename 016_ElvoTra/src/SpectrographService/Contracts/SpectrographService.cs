using System;
using System.Runtime.CompilerServices;

namespace ElvoTra.SpectrographService.Contracts
{
    /// <summary>
    /// The numeric values are hardware IDs stored in the EEPROM, so they must not be renumbered.
    /// Values 1 and 2 are not assigned.
    /// </summary>
    public enum UHTSHardwareIdForEEPROM
    {
        //This HardwareId is not specified in the eeprom
        invalid = -1,
        
        /// <summary>
        /// Each member name has the form UHTS plus a number plus a letter, with an optional suffix.
        /// </summary>
        UHTS300M = 0,
        UHTS300S_VIS = 3,
        UHTS600S_VIS = 4,
        UHTS400S_NIR = 5,
        UHTS400S_UV_BLUE = 6,
        UHTS300S_GREEN_NIR = 7,
        UHTS300S_NIR_InGaAs = 8,
        UHTS600S_VIS_G2 = 9,
    }

    /// <summary>
    /// The members have implicit values starting at 0. Add new members only at the end, or the
    /// values of existing members will shift.
    /// </summary>
    public enum SpectrographCapabilities
    {
        HasUHTSSetup,
        HasActonSetup,
        CanMoveGrating,
        CanDefineStartupPosition,
        HasCertifiedSpectrumLogic,
        HasHarmonicDrive,
    }

    /// <summary>
    /// Zero is reserved for invalid, so an uninitialized TurretNr reads as invalid. The turrets are
    /// numbered from 1 to 3.
    /// </summary>
    public enum TurretNr
    {
        invalid = 0,
        One = 1,
        Two = 2,
        Three = 3,
    }
}
namespace ElvoTra.SpectrographService.Contracts.Calibration
{
    /// <summary>
    /// Chooses how the wavelength calibration is computed. The members have implicit values
    /// starting at 0, so the order matters if the values are stored.
    /// </summary>
    public enum CalibrationStrategy
    {
        UHTS_SingleMode, //UHTS_300S,UHTS_300M, UHTS_VIOLET_400S, UHTS_GREEN_300S, UHTS_IRN_300S, UHTS_VIS_600S, UHTS_VIO_400S see eeprom and as we currently have only one multiblaze grating all are the same, tu support scalable gratings like scattering, these should be no multi mode calibrations
        UHTS_MultiMode, //UHTS_400M(Multi Blaze Grating)
        Acton,
        Polynom_Fitting
    }
}

// To avoid the warning "The type 'EmbeddedAttribute' is defined in an assembly that is not referenced", the follownig code is required
// after updating to VS 2019 and .NET Framework 4.8
// Check here: https://stackoverflow.com/questions/64749385/predefined-type-system-runtime-compilerservices-isreadonlyattribute-is-not-defi
namespace Microsoft.CodeAnalysis
{
  internal sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices
{
    // Needed by records and init accessors on .NET Framework 4.8.
    internal static class IsExternalInit { }

    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// These compiler attributes are declared here because .NET Framework 4.8 does not ship
        /// them.
        /// </summary>
        public RefSafetyRulesAttribute(int a) => this.Version = a;

        public readonly int Version;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single flag byte applies to the whole type. The array overload gives one flag per
        /// nested type argument.
        /// </summary>
        public NullableAttribute(byte a) => NullableFlags = new byte[]
        { a };

        public NullableAttribute(byte[] a) => NullableFlags = a;

        public readonly byte[] NullableFlags;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Sets the default nullability flag for every member inside the annotated scope.
        /// </summary>
        public NullableContextAttribute(byte a) => Flag = a;

        public readonly byte Flag;
    }
}
