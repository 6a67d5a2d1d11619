/*
 * Immutable record grouping two double correction values with rotation sensor parameters, compared
 * by value.
 */
namespace ElvoTra.SpectrographMath;

public record HarmonicDriveCorrectionParameter(double GratingStepOffset, double GratingAngleCorrectionFactor,
    RotationSensorParameters RotationSensorParameter);
