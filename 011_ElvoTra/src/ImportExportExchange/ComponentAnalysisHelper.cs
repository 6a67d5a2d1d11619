/*
 * Checks line-range, slice and buffer arguments against a cube's dimensions, and a component index
 * against a component analysis, throwing an exception on the first mismatch.
 */
namespace ElvoTra.ImportExportExchange
{
    public static class ComponentAnalysisHelper
    {
        public static void ThrowWhenCubeParametersDontMatch(CubeSize cubeSize, int startLine, int nrOfLines, int z, float[] lineData = null)
        {
            if (cubeSize == null) { throw new System.Exception("Component Analysis Cube Size not defined"); }

            if (nrOfLines <= 0) throw new System.ArgumentException("nrOfLines must be > 0");
            // The row range is half-open: with SizeY 100, startLine 95 and nrOfLines 5 pass, while
            // 6 lines would reach row 100 and throw.
            if (startLine < 0 || startLine + nrOfLines > cubeSize.SizeY) throw new System.ArgumentException($"startLine must be >= 0 && startLine + nrOfLines <= {cubeSize.SizeY}");
            if (z < 0 || z >= cubeSize.SizeZ) throw new System.ArgumentException($"z must be >= 0 && < {cubeSize.SizeZ}");
            // A null lineData skips this check; otherwise it must hold exactly nrOfLines rows of
            // SizeX floats, e.g. 640 × 2 = 1280.
            if (lineData != null && lineData.Length != cubeSize.SizeX * nrOfLines) throw new System.ArgumentOutOfRangeException($"lineData[{lineData.Length}] != {cubeSize.SizeX * nrOfLines}");
        }


        public static void ThrowWhenComponentIndexDoesNotMatch(ComponentAnalysis aCA, int aIndex)
        {
            var numCAComponents = aCA.Components.Length;
            if (aIndex >= numCAComponents) throw new System.ArgumentOutOfRangeException("Wrong Component Index: " + aIndex.ToString() + ", Num Components = " + numCAComponents.ToString());
        }
    }
}
