using System;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	public static class DataPreprocessing
	{
		public static EquidistantRamanSpectrum RemoveBackground(EquidistantRamanSpectrum aInputSpectrum, int aRadiusWavenumbers)
		{
            float[] backgroundRemovedData = RollingCircleSubtraction.CalculateByWavenumberRadius(aInputSpectrum.YData, aRadiusWavenumbers, aInputSpectrum.TransWavenumbers.StepX, true);
            return aInputSpectrum.Clone(backgroundRemovedData);
		}

		public static EquidistantRamanSpectrum RemoveRayleigh(EquidistantRamanSpectrum aInputSpectrum, int leftSize, int rightSize)
		{
			//Go through spectrum to find the x-values to cut
			int indexLeftRemove = -1; //<- value that shoulg be removed
			int indexRightRemove = -1; //<-value that should be removed
			double newStartX = 0;
			double currentX = aInputSpectrum.TransWavenumbers.StartX;
			for (int i = 0; i < aInputSpectrum.NumValues; i++)
			{
				if (indexLeftRemove == -1)
				{
					if(currentX > -(leftSize))
						indexLeftRemove = i; //this was the first value > leftsize
				}
				if(indexRightRemove == -1)
				{
					if (currentX > rightSize)
					{
						indexRightRemove = i;
						newStartX = currentX;
						break;
					}
				}
				currentX += aInputSpectrum.TransWavenumbers.StepX;
			}
		

			if(indexLeftRemove == indexRightRemove) //Nothing to remove
			{
				return aInputSpectrum;
			}

			if(indexLeftRemove == -1 || indexRightRemove == -1) //Do not edit the spectrum in this case
			{ 
				return aInputSpectrum;
			}
		

			bool cutLeftSide = false;
			if (indexLeftRemove < aInputSpectrum.NumValues / 2)
				cutLeftSide = true;

			int dataLength;
			int cutIndex;
			if (cutLeftSide)
			{
				dataLength =  aInputSpectrum.NumValues - indexRightRemove;
				cutIndex  =  indexRightRemove;
			}
			else
			{
				dataLength = indexLeftRemove;
				cutIndex =  0;
				newStartX = aInputSpectrum.TransWavenumbers.StartX;
			}

			float[] newYData = new float[dataLength];
			for (int i = 0; i < dataLength; i++)
			{
				newYData[i] = aInputSpectrum.YData[cutIndex + i];
			}

			var newTransformation = new LinearStepsTransformation(newStartX, aInputSpectrum.TransWavenumbers.StepX);
			return aInputSpectrum.Clone(newYData, newTransformation);
		}

		public static EquidistantRamanSpectrum CropDataOrThrow(EquidistantRamanSpectrum aData, DoubleRange aRange)
		{
			if(aRange.Diff== 0)
				throw new RangeTooSmallException();

			//Go through spectrum to find the x-values to cut
			int indexLeft  = -1; //<-Value will be removed
			int indexRight = -1; //<-Value will be removed

			double newStartX = 0;
			double currentX = aData.TransWavenumbers.StartX;
			for (int i = 0; i < aData.NumValues; i++)
			{
				if (indexLeft == -1)
				{
					if (currentX >= aRange.Min)
					{
						indexLeft = i; //this was the first value that is inside or equal to remove range
						newStartX = currentX;
					}
				}
				if (indexRight == -1)
				{
					if (currentX + aData.TransWavenumbers.StepX > aRange.Max || i == aData.NumValues -1)
					{
						indexRight = i;
						break;
					}
				}
				currentX += aData.TransWavenumbers.StepX;
			}

			if (indexLeft == indexRight) //ROI is too small
			{
				throw new RangeTooSmallException();
			}

			if (indexLeft == -1 || indexRight == -1)
			{ 
				throw new RangeTooSmallException();
			}

			int dataLength = indexRight - indexLeft + 1;
			int cutIndex = indexLeft;

			float[] newYData = new float[dataLength];
			for (int i = 0; i < dataLength; i++)
			{
				newYData[i] = aData.YData[cutIndex + i];
			}

			var newTransformation = new LinearStepsTransformation(newStartX, aData.TransWavenumbers.StepX);
			return aData.Clone(newYData, newTransformation);
		}

		[Serializable]
		public class RangeTooSmallException : Exception
		{
			public RangeTooSmallException()
			{
			}

			public RangeTooSmallException(string message) : base(message)
			{
			}

			public RangeTooSmallException(string message, Exception innerException) : base(message, innerException)
			{
			}

			protected RangeTooSmallException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
			}
		}

	}
}
