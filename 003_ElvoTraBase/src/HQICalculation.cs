/*
 * Scores how closely two float arrays agree as a percentage, using the formula chosen by aKind;
 * identical non-constant arrays score 100. Peaks and PearsonsCorrelation call back into
 * CalculateHQI with CorrelationCoefficient, and a kind that no branch handles throws.
 */
using System;

namespace ElvoTra.Base
{
	public class HQICalculation
	{
		/// <summary>
		/// Calculates the HQI of two arrays using given HQIKind
		/// </summary>
		public static double CalculateHQI(float[] aArray1, float[] aArray2, HQIKind aKind)
		{						
			// Lengths come from aArray1 alone: aArray2 must hold at least as many values, and any
			// extra ones are ignored.
			int size = aArray1.Length;

			// Hilbert: the cosine of the angle between the two arrays in percent, independent of
			// their scale.
			if (aKind == HQIKind.Hilbert)
			{
				double product = 0, norm1 = 0, norm2 = 0;
				for (int i = 0; i < size; i++)
				{
					product += (double)aArray1[i] * aArray2[i];
					norm1 += (double)aArray1[i] * aArray1[i];
					norm2 += (double)aArray2[i] * aArray2[i];
				}
				// [1,2] against [2,4] gives a product of 10 and norms of 5 and 20, so 10/10·100 =
				// 100; an all-zero array scores 0 instead of dividing by zero.
				return norm1 > 1.0E-30 && norm2 > 1.0E-30 ? product / Math.Sqrt(norm1 * norm2) * 100.0 : 0;
			}

			// Peaks: the correlation coefficient over the points where either array lies above
			// its mean, so flat baseline does not count.
			if (aKind == HQIKind.Peaks)
			{
				double mean1 = 0, mean2 = 0;
				for (int i = 0; i < size; i++) { mean1 += aArray1[i]; mean2 += aArray2[i]; }
				// Max(size, 1) keeps an empty array from dividing by zero; with fewer than two
				// selected points the score is 0.
				mean1 /= Math.Max(size, 1);
				mean2 /= Math.Max(size, 1);
				var peaks1 = new System.Collections.Generic.List<float>();
				var peaks2 = new System.Collections.Generic.List<float>();
				for (int i = 0; i < size; i++)
				{
					if (aArray1[i] > mean1 || aArray2[i] > mean2) { peaks1.Add(aArray1[i]); peaks2.Add(aArray2[i]); }
				}
				return peaks1.Count > 1 ? CalculateHQI(peaks1.ToArray(), peaks2.ToArray(), HQIKind.CorrelationCoefficient) : 0;
			}

			// Pearson's correlation r in percent; the correlation coefficient below is r squared
			// with r's sign.
			if (aKind == HQIKind.PearsonsCorrelation)
			{
				double signedSquare = CalculateHQI(aArray1, aArray2, HQIKind.CorrelationCoefficient);
				// A signed square of -64 becomes -√0.64·100 = -80.
				return Math.Sign(signedSquare) * Math.Sqrt(Math.Abs(signedSquare) / 100.0) * 100.0;
			}

			if(aKind == HQIKind.CorrelationCoefficient)			
			{
                double value1Average = 0;
                double value2Average = 0;

				for(int i = 0; i < size; i++)
				{				
					double value1 = aArray1[i];
                    double value2 = aArray2[i];
                    
                    value1Average += value1;
                    value2Average += value2;					
				}

				// For empty arrays this yields NaN, but the loop below then never runs and the
				// result stays 0.
				value1Average /= size;
				value2Average /= size;

				double bez;
                double bene;
                double bnenn;

				bez = 0;
				bene = 0;
				bnenn = 0;

				for(int i = 0; i < size; i++)
				{                    
                    double value1 = (aArray1[i] - value1Average);
                    double value2 =  (aArray2[i] - value2Average);

					bez += value2 * value1;
					bene += value2 * value2;
					bnenn += value1 * value1;
				}

                double HQI = 0;
				if ((bene > 1.0E-30) && (bnenn > 1.0E-30))
				{					
					// Signed r² in percent: bez is the covariance sum, and bene and bnenn are the
					// variance sums of array 2 and array 1. A constant array scores 0, and exactly
					// opposite arrays score -100.
					HQI = System.Math.Sign(bez)*bez*bez/bene/bnenn*100.0;
				}
                return HQI;
			}
			else if(aKind == HQIKind.AbsoluteDifference)
			{
				double summeFehlerAbsolutFit = 0;
				double summeReferenzAbsolut = 0;

				for(int i = 0; i < size; i++)
				{					
					double referenzWert = aArray1[i];
					double meanWert = aArray2[i];

					summeFehlerAbsolutFit += System.Math.Abs(referenzWert - meanWert);
					summeReferenzAbsolut += System.Math.Abs(referenzWert);
				}

				double hqi = 0;

				if (summeReferenzAbsolut > 1.0E-30)
				{					
					// aArray1 is the reference: [2,2] against [1,3] gives 2/4, so 50; errors
					// larger than the reference make the score negative.
					hqi = (1.0 - summeFehlerAbsolutFit/summeReferenzAbsolut)*100.0;
				}

				return hqi;
			}
			else if(aKind == HQIKind.LeastSquares)
			{
				double summeFehlerQuadratFit = 0.0;
				double summeReferenzQuadrat = 0.0;
				
				for(int i = 0; i < size; i++)
				{					
					double referenzWert = aArray1[i];
					double meanWert = aArray2[i];

					summeFehlerQuadratFit += (referenzWert - meanWert) * (referenzWert - meanWert);
					summeReferenzQuadrat += referenzWert * referenzWert;
				}

				double hqi = 0;

				if (summeReferenzQuadrat > 1.0E-30)
				{					
					// The same pair gives 2/8, so 75.
					hqi = (1.0 - summeFehlerQuadratFit/summeReferenzQuadrat)*100.0;
				}

				return hqi;
			}
			else if(aKind == HQIKind.EuclideanDistance)	
			{
				double euclideanDifference = 0;
				double euclideanLength = 0;

				for(int i = 0; i < size; i++)
				{					
					double value1 = aArray1[i];
					double value2 = aArray2[i];

					
					euclideanDifference += (value1 - value2) * (value1 - value2);
					euclideanLength += value1 * value1;
				}

				euclideanDifference = Math.Sqrt(euclideanDifference);
				euclideanLength = Math.Sqrt(euclideanLength);


				double hqi = 0;
				if (euclideanLength > 1.0E-30)
				{					
					// The same pair gives √2/√8 = 0.5, so 50.
					hqi = (1.0 - euclideanDifference/euclideanLength)*100.0;
				}

				return hqi;
				
			}
			
			throw new Exception("HQIKind must be implemented");			
		}
	}
}
