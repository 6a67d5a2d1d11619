/*
 * Interpolates linearly through x/y sample points. The base class stores the caller's arrays by
 * reference and hands them to SortTools.TupleSort when x is not ascending; the subclass finds the
 * bracketing pair by bisection.
 */
namespace ElvoTra.Base
{
	public abstract class InterpolationXY
	{
		protected int NumberOfPoints;

		public double[] XArray;
		public double[] YArray;
		public abstract double Interpolate(double x);

		public InterpolationXY(double[] aXArray, double[] aYArray)
		{
			NumberOfPoints = aXArray.Length;
			XArray = aXArray;
			YArray = aYArray;
			// With fewer than two points, no order check runs.
			if (NumberOfPoints < 2) return;

			checkAndSortData();
		}

		private void checkAndSortData()
		{
			double xPreviousValue = XArray[0];

			for (int i = 1; i < NumberOfPoints; i++)
			{
				if(XArray[i] < xPreviousValue)
				{
					SortTools.TupleSort(XArray, YArray, false);
					return;
				}					

				xPreviousValue = XArray[i];
			}
		}

	}

	public class LinearInterpolationXY : InterpolationXY
	{
		public LinearInterpolationXY(double[] aXArray, double[] aYArray) : base(aXArray, aYArray) {}
		
		public override double Interpolate(double x)
		{
    	  int low=0, high= NumberOfPoints-1;
    	  double h;
    	  // Bisection narrows low and high to adjacent points around x; an x outside the range
    	  // extrapolates from the first or last segment. With X = [0,1,2] and Y = [0,10,40], x =
    	  // 1.5 gives 25 and x = 3 gives 70.
    	  while (high - low > 1) 
		  {
     	   int midIndex= (high+low) >> 1;
      	   if ( XArray[midIndex] > x)
        	   high=midIndex;
      	   else low=midIndex;
    	  }
    	  h=XArray[high]-XArray[low];
    	  return YArray[low]+(YArray[high]-YArray[low])/h*(x-XArray[low]);
		}
	}
}
