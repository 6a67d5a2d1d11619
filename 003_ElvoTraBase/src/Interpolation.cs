/*
 * Fills the masked positions of a float array with straight lines between the nearest unmasked
 * neighbours, either in place or on a clone that leaves the input unchanged.
 */
using System;

namespace ElvoTra.Base
{
	public class Interpolation
	{
		public static float[] CalculateLinearInterpolationByMask(float[] aArray, bool[] aMaskToInterpolate)
		{
			float[] arrayToInterpolate = (float[])aArray.Clone();
			CalculateLinearInterpolationByMaskInplace(arrayToInterpolate, aMaskToInterpolate);
			return arrayToInterpolate;
		}

		public static void CalculateLinearInterpolationByMaskInplace(float[] aArray, bool[] aMaskToInterpolate)
		{
			if(aArray.Length != aMaskToInterpolate.Length)
			{
				throw new ArgumentException("Arrays must have same size");
			}

			int size = aArray.Length;

			int startIndex = -1;
			int i = 0;	
			while(i < size)
			{				
				if(aMaskToInterpolate[i])
				{									
					while(i < size && aMaskToInterpolate[i])
					{	
						i++;
					}
					
					float startValue = 0;
					float slope = 0;

					// For an interior run, [1,?,?,4] gives slope 3/3 = 1 and fills in 2 and 3.
					if(startIndex != -1 && i != size)
					{
						startValue = aArray[startIndex];
						slope = (aArray[i] - aArray[startIndex]) / (i-startIndex);
					}
					else
					{
						// A run at an edge copies its single neighbour with slope 0; an all-masked
						// array is left as it is.
						bool startEdgeOfArray = startIndex == -1;
						bool endEdgeOfArray = i == size;

						if(startEdgeOfArray && endEdgeOfArray)					
							return;
						else if(startEdgeOfArray)
							startValue = aArray[i];
						else if(endEdgeOfArray)
							startValue = aArray[startIndex];
					}
					
					for(int j = startIndex+1; j < i; j++)
					{
						aArray[j] = startValue + slope * (j - startIndex);
					}					
				}
				else
				{										
					// startIndex holds the last unmasked position before the next run.
					startIndex = i;
					i++;
				}
			}
		}
	}
}
