/*
 * Defines the serializable value types that the spectrograph service contracts exchange: a
 * spectrograph type description, certification info, UHTS home-search status, TIM offsets, and an
 * encoder reading and analysis text. It also holds a peak-width provider and a spherical
 * distortion record. All are plain holders, set once in constructors or initializers. The
 * exception is the provider, which answers every peak-width query with one width fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrumGeneration;

namespace ElvoTra.SpectrographService.Contracts
{
    [DataContract]
    public class SpectrographTypeDescription
    {
        /// <summary>
        /// The constructor fills this with ToHashSet, so duplicate capabilities collapse to one
        /// entry and membership checks do not depend on input order.
        /// </summary>
        [DataMember]
        public readonly HashSet<SpectrographCapabilities> Capabilities;

        [DataMember]
        public readonly string Brand;

        [DataMember]
        public readonly string SpectrographType;

        [DataMember]
        public readonly string DisplayName;

        public SpectrographTypeDescription(IEnumerable<SpectrographCapabilities> capabilities, string brand, string spectrographType, string displayName)
        {
            // ToHashSet enumerates the input once. A null sequence throws ArgumentNullException
            // here, and an input of [A, A, B] becomes a set of two.
            this.Capabilities = capabilities.ToHashSet();
            this.Brand = brand;
            this.SpectrographType = spectrographType;
            DisplayName = displayName;
        }
    }

    [Serializable]
    public struct CertifiedSpectrumInformation
    {
        public readonly double MinutesSinceCertification;
        public readonly string AdditionalInfo;

        public CertifiedSpectrumInformation(double minutesSinceCertification, string additionalInfo)
        {
            this.MinutesSinceCertification = minutesSinceCertification;
            this.AdditionalInfo = additionalInfo;
        }

        /// <summary>
        /// A parameterless struct constructor, so new CertifiedSpectrumInformation() yields zero
        /// minutes and an empty, non-null AdditionalInfo. default(CertifiedSpectrumInformation) and
        /// array elements skip it and leave AdditionalInfo null.
        /// </summary>
        public CertifiedSpectrumInformation()
        {
            this.MinutesSinceCertification = 0;
            this.AdditionalInfo = string.Empty;
        }
    }

    [DataContract]
    public sealed class FindHomePositionStatus
    {
        [DataMember]
        public readonly uint SeekResult;

        [DataMember]
        public readonly uint SeekStatusValue;

        public FindHomePositionStatus(uint seekResult, uint seekStatusValue)
        {
            SeekResult = seekResult;
            SeekStatusValue = seekStatusValue;
        }
    }

    [DataContract]
    public sealed class UHTSTIMOffsets
    {
        [DataMember]
        public readonly uint StartupTIMOffset;

        [DataMember]
        public readonly uint StoredTIMOffset;

        public UHTSTIMOffsets(uint startupTIMOffset, uint storedTIMOffset)
        {
            StartupTIMOffset = startupTIMOffset;
            StoredTIMOffset = storedTIMOffset;
        }
    }

    [DataContract]
    public sealed class UHTSEncoderDiscAnalysisResult
    {
        /// <summary>
        /// Initialized to an empty string, so a new instance carries no null result text unless one
        /// is assigned.
        /// </summary>
        [DataMember]
        public string ResultString = string.Empty;
    }

    [DataContract]
    public sealed class UHTSEncoderReading
    {
        [DataMember]
        public uint RawEncoderValue;

        [DataMember]
        public uint EncoderErrorState;
    }

    public class SpectralPeakWidthProvider_FixedPeakWidth : ISpectralPeakWidthProvider
    {
        private readonly SpectralPeakWidth FixedPeakWidth;
        public SpectralPeakWidthProvider_FixedPeakWidth(double aPeakWidth_FWHM)
        {
            FixedPeakWidth = new SpectralPeakWidth(aPeakWidth_FWHM);
        }

        /// <summary>
        /// Ignores both the wavelength and the pixel and returns the instance built in the
        /// constructor. A provider made with 3.0 gives that same width for 400 nm at pixel 10 and
        /// for 800 nm at pixel 1000.
        /// </summary>
        SpectralPeakWidth ISpectralPeakWidthProvider.GetPeakWidth_Pixels_For_WavelengthAtPixel(Wavelength aWavelength, double aPixel)
        {
            return FixedPeakWidth;
        }
    }
    
    public struct SphericalDistortionAtWavelength
    {
        public readonly Wavelength WL;
        public readonly double AverageDistance;
        public readonly double SphericalDistanceRange;

        public SphericalDistortionAtWavelength(Wavelength aWL, double avDist, double sphDist)
        {
            this.WL = aWL;
            this.AverageDistance = avDist;
            this.SphericalDistanceRange = sphDist;
        }
    }
}
