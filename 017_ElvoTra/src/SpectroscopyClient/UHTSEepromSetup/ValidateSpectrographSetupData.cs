/*
 * Checks UHTS spectrograph setup data before wrapping it in ValidatedUHTSSetupData. Every rule
 * throws SpectrographSetupDataValidationException with a readable message. ValidateUHTSSetupData
 * runs the rules in a fixed order, so only the first broken rule is reported. The rotation encoder
 * rule runs only for harmonic drive devices. The rules are public and can also be called one at a
 * time.
 */
using System;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    public static class ValidateSpectrographSetupData
    {
        public static ValidatedUHTSSetupData ValidateUHTSSetupData(UHTSSetupData data, bool isHarmonicDriveUHTS)
        {
            // SetupInfo is checked first; the grating rules that follow read GratingsWithNulls
            // without a null check of their own.
            SpectrographTypeMustBeSelected(data);
            AtLeastOnGratingMustBeSelected(data);
            GratingsMustBeFilledInAscendingOrder(data);
            GratingsMustNotBeTheSame(data);
            NrOfGratingsMustMustFitOnGratingTurret(data);
            SerialNumberMustNotBe0(data);
            if (isHarmonicDriveUHTS)
            {
                RotationEncoderInfoMustBeSet(data);
            }

            return new ValidatedUHTSSetupData(data);
        }

        public static void SpectrographTypeMustBeSelected(UHTSSetupData data)
        {
            if (data.SetupInfo == null)
            {
                throw new SpectrographSetupDataValidationException("Spectrograph Type must be selected");
            }

            // A type ID that has no member in UHTSHardwareIdForEEPROM is rejected, and the message
            // shows the bad number.
            if (!Enum.IsDefined(typeof(UHTSHardwareIdForEEPROM), data.SetupInfo.HardwareTypeIDNumber))
            {
                throw new SpectrographSetupDataValidationException(
                    $"Spectrograph Type (= {data.SetupInfo.HardwareTypeIDNumber}) must be a valid Hardware Type ID Number (Spectrograph Definition List invalid)");
            }
        }

        public static void AtLeastOnGratingMustBeSelected(UHTSSetupData data)
        {
            // Fails for an empty array and for one with only null slots, for example [null, null,
            // null].
            var atLeastOneGratingIsSelectedCheck1 = data.GratingsWithNulls.Length == 0;
            var atLeastOneGratingIsSelectedCheck2 = data.GratingsWithNulls.All(g => g == null);
            if (atLeastOneGratingIsSelectedCheck1 || atLeastOneGratingIsSelectedCheck2)
            {
                throw new SpectrographSetupDataValidationException("At least one Grating must be selected");
            }
        }

        public static void GratingsMustBeFilledInAscendingOrder(UHTSSetupData data)
        {
            // Counts the non-null gratings (n) and requires the first n slots to be filled, so
            // gratings are packed from the start. [A, null, B] gives n = 2 and slot 1 is null, so
            // it throws; [A, B, null] passes. The count is worked out again on each loop pass.
            for (var j = 0; j < data.GratingsWithNulls.Where(g => g != null).Count(); j++)
            {
                if (data.GratingsWithNulls[j] == null)
                {
                    throw new SpectrographSetupDataValidationException(
                        "The Gratings must be defined in ascending order");
                }
            }
        }

        public static void GratingsMustNotBeTheSame(UHTSSetupData data)
        {
            // Distinct uses the default equality of the grating type, so [A, A] gives 2 against 1
            // and throws.
            if (data.GratingsWithNulls.Where(g => g != null).Count() !=
                data.GratingsWithNulls.Where(g => g != null).Distinct().Count())
            {
                throw new SpectrographSetupDataValidationException(
                    "Gratings list must not contain two or more equal Gratings");
            }
        }

        public static void NrOfGratingsMustMustFitOnGratingTurret(UHTSSetupData data)
        {
            var nrOfGratings = data.GratingsWithNulls.Where(g => g != null).Count();
            // Any turret type other than the two- and three-grating turrets is rejected, whatever
            // the grating count.
            switch (data.TurretType)
            {
                case GratingTurretType.TwoGratingTurret:
                    if (nrOfGratings > 2)
                    {
                        throw new SpectrographSetupDataValidationException(
                            $"Too many gratings ({nrOfGratings}) for 2-Grating Turret");
                    }

                    break;
                case GratingTurretType.ThreeGratingTurret:
                    if (nrOfGratings > 3)
                    {
                        throw new SpectrographSetupDataValidationException(
                            $"Too many gratings ({nrOfGratings}) for 3-Grating Turret");
                    }

                    break;
                default:
                    throw new SpectrographSetupDataValidationException("unknown Turret Type");
            }
        }

        public static void SerialNumberMustNotBe0(UHTSSetupData data)
        {
            if (data.SerialNumber == 0)
            {
                throw new SpectrographSetupDataValidationException("Serial Number must not be 0");
            }
        }

        public static void RotationEncoderInfoMustBeSet(UHTSSetupData data)
        {
            if (data.RotationEncoderInfo == null)
            {
                throw new SpectrographSetupDataValidationException("Rotation Encoder Info must not be null");
            }

            // EncoderBits must lie in the inclusive range 26 to 32.
            if (data.RotationEncoderInfo.EncoderBits < 26 || data.RotationEncoderInfo.EncoderBits > 32)
            {
                throw new SpectrographSetupDataValidationException(
                    "Rotation Encoder Bits must be >=26 && <=32");
            }

            if (data.RotationEncoderInfo.EncoderResolution_nm == 0)
            {
                throw new SpectrographSetupDataValidationException(
                    "Rotation Encoder Resolution must not be 0");
            }
        }
    }
}
