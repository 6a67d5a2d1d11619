/*
 * Wraps the eight geometry and resolution parameters of one named sequencer so that scan classes
 * can lock and write them together. The constructor resolves every parameter once, from paths
 * built on the sequencer name. Callers then take LockAllParameter and, while holding it, call the
 * setters, which write straight through to the parameters. Each setter writes only the values it
 * names and leaves the others as they were.
 */
using System;
using System.Collections.Generic;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    internal class GeometryAndResolutionSetter
    {
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMFloatParameter widthInMicronsCOMParameter;
        private readonly ICOMFloatParameter heightInMicronsCOMParameter;
        private readonly ICOMFloatParameter gammaInDegreeCOMParameter;
        private readonly ICOMFloatParameter centerXCOMParameter;
        private readonly ICOMFloatParameter centerYCOMParameter;
        private readonly ICOMFloatParameter centerZCOMParameter;
        private readonly ICOMIntParameter pointsPerLineCOMParameter;
        private readonly ICOMIntParameter linesPerImageCOMParameter;

        public GeometryAndResolutionSetter(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker, string sequencerName)
        {
            parameterLocker = aParameterLocker;

            // For sequencerName "SequencerScanImage" this gives
            // "UserParameters|SequencerScanImage|Geometry|", so width resolves to
            // "UserParameters|SequencerScanImage|Geometry|Width".
            var geometryPath = $"UserParameters|{sequencerName}|Geometry|";
            widthInMicronsCOMParameter = aComParameters.GetFloatParameter(geometryPath + "Width");
            heightInMicronsCOMParameter = aComParameters.GetFloatParameter(geometryPath + "Height");
            gammaInDegreeCOMParameter = aComParameters.GetFloatParameter(geometryPath + "Gamma");
            centerXCOMParameter = aComParameters.GetFloatParameter(geometryPath + "CenterX");
            centerYCOMParameter = aComParameters.GetFloatParameter(geometryPath + "CenterY");
            centerZCOMParameter = aComParameters.GetFloatParameter(geometryPath + "CenterZ");

            // Resolution parameters sit directly under the sequencer node, not under Geometry,
            // e.g. "UserParameters|SequencerScanImage|PointsPerLine".
            var resolutionPath = $"UserParameters|{sequencerName}|";
            pointsPerLineCOMParameter = aComParameters.GetIntParameter(resolutionPath + "PointsPerLine");
            linesPerImageCOMParameter = aComParameters.GetIntParameter(resolutionPath + "LinesPerImage");
        }

        /// <summary>
        /// A fresh list is built on each call; it holds all eight fields assigned in the
        /// constructor, so a parameter added there must also be added here to be locked.
        /// </summary>
        private List<ICOMParameter> createComParametersList()
        {
            return new List<ICOMParameter> { widthInMicronsCOMParameter, heightInMicronsCOMParameter, gammaInDegreeCOMParameter, centerXCOMParameter, centerYCOMParameter, centerZCOMParameter, pointsPerLineCOMParameter, linesPerImageCOMParameter };
        }

        /// <summary>
        /// Returns the locker's disposable; the lock lasts until the caller disposes it, so it has
        /// to enclose both the setter calls and the sequencer run.
        /// </summary>
        public IDisposable LockAllParameter()
        {
            return parameterLocker.LockParameters(createComParametersList());
        }

        public void SetCenterPositionXYZ(CenterPositionSettings aCenterPosition)
        {
            centerXCOMParameter.SetValue(aCenterPosition.X);
            centerYCOMParameter.SetValue(aCenterPosition.Y);
            centerZCOMParameter.SetValue(aCenterPosition.Z);
        }

        /// <summary>
        /// Leaves CenterZ untouched; ImageScan uses this form when Z comes from feedback.
        /// </summary>
        public void SetCenterPositionXY(double aX, double aY)
        {
            centerXCOMParameter.SetValue(aX);
            centerYCOMParameter.SetValue(aY);
        }

        public void SetGeometry(ScanGeometrySettings aGeometrySettings)
        {
            widthInMicronsCOMParameter.SetValue(aGeometrySettings.WidthInMicrons);
            heightInMicronsCOMParameter.SetValue(aGeometrySettings.HeightInMicrons);
            gammaInDegreeCOMParameter.SetValue(aGeometrySettings.GammaInDegrees);
        }

        /// <summary>
        /// Writes width and gamma only: height is not written and keeps its previous value. Depth
        /// scans use this form.
        /// </summary>
        public void SetGeometry(double aWithInMicrons, double aGammaInDegrees)
        {
            widthInMicronsCOMParameter.SetValue(aWithInMicrons);
            gammaInDegreeCOMParameter.SetValue(aGammaInDegrees);
        }

        /// <summary>
        /// Maps the pixel width to PointsPerLine and the pixel height to LinesPerImage.
        /// </summary>
        public void SetResolution(ScanResolutionSettings aResolutionSettings)
        {
            pointsPerLineCOMParameter.SetValue(aResolutionSettings.WidthInPixels);
            linesPerImageCOMParameter.SetValue(aResolutionSettings.HeightInPixels);
        }
    }
}
