/*
 * Measures how widely each stack entry smooths by running the stack calculation on a unit impulse
 * and taking each result's standard deviation, treating its values as weights over indexes. The
 * returned list follows stack order, so its first value is 0 for the unsmoothed impulse.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base.GaussStack.DataObjects;

namespace ElvoTra.Base.GaussStack.Models
{
    public static class GaussStackSigmaDetector
    {
        public static List<float> DetectSigmas(int aOriginalDataSize, NumberOfIterationsAndSubIterations aNumbersOfIterations, GaussStackFilters aGaussStackFilter)
        {
            var sigmaDetectionData = createDataForSigmaDetection(aOriginalDataSize);

            var gaussStackForSigmaDetection = GaussStackAlgorithm.Calculate(sigmaDetectionData, aNumbersOfIterations, aGaussStackFilter);

            var sigmaListForStack = new List<float>();
            
            // Weighted mean and mean square of the index; their difference is the variance, and
            // Abs keeps rounding from giving a negative root.
            foreach (var data in gaussStackForSigmaDetection)
            {
                var normfactor = 0.0f;
                var meanvalue = 0.0f;
                var meansquares = 0.0f;

                for (var index = 0; index < aOriginalDataSize; index++)
                {
                    var tmp = data[index];
                    normfactor += tmp;
                    meanvalue += tmp * index;
                    meansquares += tmp * index * index;
                }

                meanvalue /= normfactor;
                meansquares /= normfactor;
                var z = Math.Sqrt(Math.Abs(meansquares - meanvalue * meanvalue));

                sigmaListForStack.Add((float)z);
            }
            
            return sigmaListForStack;
        }

        private static float[] createDataForSigmaDetection(int aDataArraySize)
        {
            var dataForSigmaDetection = new float[aDataArraySize];
            for (var index = 0; index < aDataArraySize; index++)
            {
                dataForSigmaDetection[index] = 0.0f;
            }

            // A single 1 at the middle index, e.g. index 50 of 100, keeping the spread away from
            // both ends.
            dataForSigmaDetection[aDataArraySize / 2] = 1.0f;

            return dataForSigmaDetection;
        }
    }
}
