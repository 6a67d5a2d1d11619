/*
 * Immutable records describing a plate's grid size, its layout parameters and each well's
 * position, indices and names.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Microplate;

record Plate(int SizeX, int SizeY);


record MicroplateParams(Plate Plate, RealPositionXY TopLeft, double DistanceMu, double DimMu);


record Well(RealPositionMicrons Position, int XIndex, int YIndex, string XName, string YName);
