/*
 * Models a component analysis as immutable records: a ComponentAnalysis bundles a non-empty array
 * of components with optional shared transformations and portable coordinate-system info. The
 * constructor runs all checks before assigning anything, so a bad combination throws
 * ArgumentException and no object is created. Spectra and cubes must each be present on every
 * component or on none. The matching shared info (spectrum info for spectra, CubeTrans for cubes)
 * must be supplied exactly when they are present.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Holds a complete component analysis
    /// together with the space transformation that applies to all components
    /// </summary>
    public record ComponentAnalysis
    {
        public readonly Component[] Components;
        /// <summary>
        /// Null exactly when no component has a cube, as enforced by throwIfImagesIncorrect.
        /// </summary>
        public readonly SpaceTransformation? CubeTrans;

        /// <summary>
        /// Null exactly when no component has a spectrum, as enforced by throwIfSpectraIncorrect.
        /// </summary>
        public readonly ComponentSpectraInfo? SpectraInfo;

        /// <summary>
        /// Not validated by the constructor, so it may be null regardless of the components.
        /// </summary>
        public readonly PortableCSInfo? PortableCS;
       
        public ComponentAnalysis(Component[] aComponents, SpaceTransformation aCubeTrans, 
            ComponentSpectraInfo aSpectraInfo, PortableCSInfo aPortableCS)
        {
            //throw if data is incorrect
            throwIfWrongLength(aComponents);
            // The emptiness check must come first: with an empty array both Any calls return
            // false, so these checks would accept null infos.
            throwIfSpectraIncorrect(aComponents, aSpectraInfo);
            throwIfImagesIncorrect(aComponents, aCubeTrans);
            //if data is correct, initialize
            Components = aComponents;
            CubeTrans = aCubeTrans;
            SpectraInfo = aSpectraInfo;
            PortableCS = aPortableCS;
        }
        private static void throwIfWrongLength(Component[] aComponents)
        {
            // A null array is not caught here; reading Length on it throws NullReferenceException.
            if (aComponents.Length == 0)
            {
                throw new ArgumentException("aComponents is empty");
            }
        }
        private static void throwIfSpectraIncorrect(Component[] aComponents, ComponentSpectraInfo aSpectraInfo)
        {
            // Example: components A with a spectrum and B without make both flags true, so the
            // next check throws.
            var cSomeComponentsHaveSpectra = aComponents.Any(x => x.Spectrum != null);
            var cSomeComponentsHaveNoSpectra = aComponents.Any(x => x.Spectrum == null);
            if (cSomeComponentsHaveSpectra && cSomeComponentsHaveNoSpectra)
            {
                throw new ArgumentException("All Components must have spectra, or none");
            }
            // Because && binds tighter than ||, this throws whenever "has spectra" and "info
            // supplied" disagree, including info supplied with no spectra.
            if (cSomeComponentsHaveSpectra && aSpectraInfo == null ||
                !cSomeComponentsHaveSpectra && aSpectraInfo != null)
            {
                throw new ArgumentException("SpectraInfo must be set if components have spectra");
            }
        }
        private static void throwIfImagesIncorrect(Component[] aComponents, SpaceTransformation? aCubeTrans)
        {
            var cSomeComponentsHaveCubes = aComponents.Any(x => x.Cube != null);
            var cSomeComponentsHaveNoCubes = aComponents.Any(x => x.Cube == null);
            if (cSomeComponentsHaveCubes && cSomeComponentsHaveNoCubes)
            {
                throw new ArgumentException("All Components must have images, or none");
            }
            // Same either-or rule as for spectra, applied to cubes and CubeTrans.
            if (cSomeComponentsHaveCubes && aCubeTrans == null ||
                !cSomeComponentsHaveCubes && aCubeTrans != null)
            {
                throw new ArgumentException("CubeTrans must be set if components have images");
            }
        }
    }
    /// <summary>
    /// ExcitationWavelength is optional and defaults to null when omitted.
    /// </summary>
    public record ComponentSpectraInfo(SpectrumTransformation Trans, double? ExcitationWavelength = null)
    {
        public SpectrumTransformation Trans { get; init; } = Trans;
        public double? ExcitationWavelength { get; init; } = ExcitationWavelength;

        /// <summary>
        /// Enables positional deconstruction, e.g. var (trans, wavelength) = info.
        /// </summary>
        public void Deconstruct(out SpectrumTransformation Trans, out double? ExcitationWavelength)
        {
            Trans = this.Trans;
            ExcitationWavelength = this.ExcitationWavelength;
        }
    }
    /// <summary>
    /// Spectrum and Cube are each optional here; their all-or-none consistency is only checked by
    /// ComponentAnalysis.
    /// </summary>
    public record Component(string Name, ComponentSpectrum? Spectrum, ComponentCube? Cube)
    {
        public string Name { get; init; } = Name;
        public ComponentSpectrum? Spectrum { get; init; } = Spectrum;
        public ComponentCube? Cube { get; init; } = Cube;
        public void Deconstruct(out string Name, out ComponentSpectrum? Spectrum, out ComponentCube? Cube)
        {
            Name = this.Name;
            Spectrum = this.Spectrum;
            Cube = this.Cube;
        }
    }
    public record ComponentSpectrum(string ZUnit)
    {
        public string ZUnit { get; init; } = ZUnit;
    }
    public record ComponentCube(string ZUnit)
    {
        public string ZUnit { get; init; } = ZUnit;
    }
    /// <summary>
    /// The three marker positions are plain double arrays whose lengths are not checked here.
    /// </summary>
    public record PortableCSInfo(double[] PositionMarker1, double[] PositionMarker2, double[] PositionMarker3, 
        Guid SessionGUID, string SampleHolderName = "")
    {
        public double[] PositionMarker1 { get; init; } = PositionMarker1;
        public double[] PositionMarker2 { get; init; } = PositionMarker2;
        public double[] PositionMarker3 { get; init; } = PositionMarker3;
        public Guid SessionGUID { get; init; } = SessionGUID;
        public string SampleHolderName { get; init; } = SampleHolderName;
    }
}
