namespace ElvoTra.Base.ImageAlgorithm;

public record ThreePointPair(ThreePoints SourcePoints, ThreePoints TargetPoints);
/// <summary>
/// Records compare by value, so swapping points breaks equality.
/// </summary>
public record ThreePoints(RealPositionXYZ P1, RealPositionXYZ P2, RealPositionXYZ P3);
