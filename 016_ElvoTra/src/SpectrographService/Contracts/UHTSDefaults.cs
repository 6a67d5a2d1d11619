/*
 * Serializable data holders for the UHTS hardware: stored defaults such as hardware ID, serial
 * number and angles, the stepper gear ratio, encoder resolution and encoder-disc properties. All
 * fields are readonly and set only in constructors, and the static factories build a new object on
 * each call. UHTSDefaults.EmptyDefaults is the unfilled marker that isFilled compares against.
 */
using System;

namespace ElvoTra.SpectrographService.Contracts
{
    [Serializable]
    public class UHTSDefaults
    {
        public readonly UHTSHardwareIdForEEPROM HardwareID;
        public readonly Int32 SerialNumber;
        public readonly float FocalLength;      //float should be ok, because we hopefully never have more than 7digits focalLength
        public readonly float GammaRad;         //see documentation - we use Rad internally and Deg at externals
        public readonly float DeltaRad;         //see documentation - we use Rad internally and Deg at externals
        public readonly float StartupWavelength;
        /// <summary>
        /// May be null; isFilled does not check it, so defaults without encoder info still count as
        /// filled.
        /// </summary>
        public readonly HarmonicDriveEncoderInfo RotationEncoderInfo_OrNULL;

        /// <summary>
        /// The object counts as filled when every checked field differs from EmptyDefaults. The
        /// floats are tested with IsNaN instead of != because NaN never equals itself, so a != test
        /// against EmptyDefaults would pass even for NaN. A serial number of -1 or the invalid
        /// hardware ID makes the object unfilled.
        /// </summary>
        public bool isFilled {  get { return 
                                                    ((HardwareID           != EmptyDefaults.HardwareID)
                                                     && (SerialNumber        != EmptyDefaults.SerialNumber)
                                                     && !float.IsNaN(FocalLength)
                                                     && !float.IsNaN(GammaRad)
                                                     && !float.IsNaN(DeltaRad)
                                                     && !float.IsNaN(StartupWavelength));
                                        } 
                            }

        /// <summary>
        /// Takes the angles already in radians and stores every value as given, without conversion
        /// or checks; EmptyDefaults is built through this constructor too.
        /// </summary>
        public UHTSDefaults(UHTSHardwareIdForEEPROM hardwareID, Int32 serialNumber, float focalLength, float gammaRad, float deltaRad, float startupWavelength, HarmonicDriveEncoderInfo rotationEncoderInfo )
        {
            HardwareID              = hardwareID;
            SerialNumber            = serialNumber;
            FocalLength             = focalLength;
            GammaRad                = gammaRad;
            DeltaRad                = deltaRad;
            StartupWavelength       = startupWavelength;
            RotationEncoderInfo_OrNULL = rotationEncoderInfo;
        }

        /// <summary>
        /// For the Service System, this object is filled with 'stored' defaults, via our drivers etc.
        /// </summary>
        public static readonly UHTSDefaults EmptyDefaults = new UHTSDefaults(UHTSHardwareIdForEEPROM.invalid, -1, float.NaN, float.NaN, float.NaN, float.NaN, null);
    }


    [Serializable]
    public class UHTSRotationSteps
    {
        public readonly int StepsForOneWormWheelRotation;
        public readonly int WormWheelRotationsForOneTurretRotation;

        /// <summary>
        /// 10000 steps per worm-wheel rotation times 180 worm-wheel rotations gives 1,800,000 steps
        /// per turret rotation; each read builds a new object.
        /// </summary>
        public static UHTSRotationSteps RotationStepsWithStepperMotor { get { return new UHTSRotationSteps(10000, 180); } }

        public UHTSRotationSteps(int stepsForOneWormWheelRotation, int wormWheelRotationsForOneTurretRotation)
        {
            StepsForOneWormWheelRotation = stepsForOneWormWheelRotation;
            WormWheelRotationsForOneTurretRotation = wormWheelRotationsForOneTurretRotation;
        }
    }

    [Serializable]
    public class HarmonicDriveEncoderInfo
    {
        public readonly UInt32 EncoderBits;
        public readonly UInt32 EncoderResolution_nm;

        /// <summary>
        /// Fixed pairs of bit count and resolution in nanometres; each call builds a new object.
        /// </summary>
        public static HarmonicDriveEncoderInfo Renishaw_26Bit_5nm() { return new HarmonicDriveEncoderInfo(26, 5); }

        public static HarmonicDriveEncoderInfo RSF_32Bit_50nm() { return new HarmonicDriveEncoderInfo(32, 50); }

        public HarmonicDriveEncoderInfo(UInt32 encoderBits, UInt32 encoderResolution_nm)
        {
            EncoderBits = encoderBits;
            EncoderResolution_nm = encoderResolution_nm;
        }
    }

    /// <summary>
    /// This is a translation of the function water-mark on the turret/encoder disc.
    /// This is used by the harmonic-drive device providers to convert encoder steps into the position of the grating.
    /// </summary>
    [Serializable]
    public class HarmonicDriveEncoderDiscProperties
    {
        public readonly double Radius_um;
        public readonly double GratingAngleCorrectionFactor;

        public readonly UInt32 StepsForFullRotation;
        public readonly UInt32 Encoder_Start;
        public readonly UInt32 Encoder_End;

        public readonly UInt32 EncoderValue_GratingZero;

        /// <summary>
        /// Stores the values as given, with no check on the order of Encoder_Start, Encoder_End and
        /// EncoderValue_GratingZero or whether they stay below StepsForFullRotation.
        /// </summary>
        public HarmonicDriveEncoderDiscProperties(double radius_um, double gratingAngleCorrectionFactor, UInt32 stepsForFullRotation, UInt32 encoder_Start, UInt32 encoder_End, UInt32 encoderValue_GratingZero)
        {
            Radius_um = radius_um;
            GratingAngleCorrectionFactor = gratingAngleCorrectionFactor;
            StepsForFullRotation = stepsForFullRotation;
            Encoder_Start = encoder_Start;
            Encoder_End = encoder_End;
            EncoderValue_GratingZero = encoderValue_GratingZero;
        }
    }
}
