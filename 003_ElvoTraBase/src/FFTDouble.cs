/*
 * Keeps a list of equal-length complex sample buffers and runs windowing, filtering, radix-2
 * Fourier transforms and power-spectrum readout on them, addressing each buffer by index.
 * CreateBuffers has to run first because it fixes the buffer count and the length N. Until then,
 * and for any index outside the allocated buffers, the other methods return without effect or
 * return 0. Each buffer has a WSS entry: windows set it, most other operations copy it from source
 * to target, and GetSpectrum divides by it. Complex transforms run DoFFT in place, while real
 * transforms pack the samples into TempBuffer for realft and four1.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace ElvoTra.Base
{
	/// <summary>
	/// Chooses where the 1/N factor of a forward and back transform pair is applied; the four
	/// public transform methods read it after the core FFT has run.
	/// </summary>
	public enum NormKind
	{
		nkNormAtBackTransformation,
		nkNormSymmetric,
		nkNoNorm
	}

	public class FFTDouble
	{
		//Wiener-Khintchin-Spectrum-Scale-Factors
		/// <summary>
		/// Holds the per-buffer scale divisor used by GetSpectrum; starts at N*N and is replaced by
		/// the window sum times N whenever a window is applied.
		/// </summary>
		double[] WSS=new double[0];
		/// <summary>
		/// TimeStep and every index, time and frequency conversion derive from this rate; with the
		/// default 0, TimeStep becomes infinite.
		/// </summary>
		private double FSampleRate;
		private uint FNumberOfBuffers;
		private uint FNumberOfSamples;

		public List<Complex[]> Buffers=new List<Complex[]>();
		/// <summary>
		/// One-based scratch array of N+1 doubles for realft, created on the first real transform
		/// and dropped whenever the buffers are rebuilt.
		/// </summary>
		private double[] TempBuffer;
		public NormKind NormKind;


		// Constructor 
		public FFTDouble()
		{
			TempBuffer=null;
			FNumberOfBuffers=0;
			FNumberOfSamples=0;
			NormKind=NormKind.nkNormAtBackTransformation;
		}

		public uint NumberOfBuffers{
			get{return FNumberOfBuffers;}
		}

		public uint NumberOfSamples{
			get{return FNumberOfSamples;}
		}

		public double SampleRate{
			get{return FSampleRate;}
			set{FSampleRate=value;}
		}

		public double TimeStep{
			get{return 1.0/SampleRate;}
			set{SampleRate=1.0/value;}
		}

		/// <summary>
		/// Bin spacing is SampleRate/N, so a rate of 1000 over 1024 samples gives about 0.977; with
		/// N = 0 the double division yields infinity.
		/// </summary>
		public double FrequencyStep{
			get{return 1.0/(NumberOfSamples*TimeStep);}
		}

		private double norm(Complex complex)
		{
			return Math.Pow(Complex.Abs(complex), 2);
		}

		//****************************************************************************************************
		//-------------------------------------- Windows -----------------------------------------------------
		//****************************************************************************************************

		public void HannWindow(int SourceBufferIndex, int TargetBufferIndex)
		{
			// Source and target may be the same buffer, since each sample is read just before it
			// is overwritten.
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
			double sum=0.0;

			for(uint i=0;i<NumberOfSamples;i++)
			{ 
				// Hann weight 0.5(1 - cos(2πi/N)); for N = 4 the weights are 0, 0.5, 1, 0.5.
				Complex c=new Complex(0.5*(1.0-Math.Cos((2.0*Math.PI*i)/NumberOfSamples)), 0);
				TargetBuffer[i]=SourceBuffer[i]*c;
				sum+=Math.Pow(Complex.Abs(c), 2);
			}
			// Window energy times N becomes the spectrum divisor: for N = 4 the squared weights
			// sum to 1.5, giving WSS = 6 instead of the unwindowed 16.
			WSS[TargetBufferIndex]=sum*NumberOfSamples;
		}

		public void WelchWindow(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
			double sum=0;

			for(int i=0;i<NumberOfSamples;i++)
			{ 
				// Parabolic weight 1 - ((i - N/2)/(N/2))²; for N = 4 the weights are 0, 0.75, 1,
				// 0.75, and their squared sum is 2.125.
				Complex c=new Complex(1-Math.Pow((i-NumberOfSamples/2.0)/(NumberOfSamples/2.0), 2.0), 0);
				TargetBuffer[i]=SourceBuffer[i]*c;
				sum+=norm(c);
			}
			WSS[TargetBufferIndex]=sum*NumberOfSamples;
		}

		public void BartlettWindow(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
			double sum=0.0;

			for(int i=0;i<NumberOfSamples;i++)
			{ 
				// N/2 is halved in integer arithmetic, and the int-minus-uint difference is
				// computed as long, so it stays negative left of centre; for N = 4 the weights are
				// 0, 0.5, 1, 0.5.
				Complex c=new Complex(1-Math.Abs((i-NumberOfSamples/2)/(double)(NumberOfSamples/2)),0);
				TargetBuffer[i]=SourceBuffer[i]*c;
				sum+=norm(c);
			}
			WSS[TargetBufferIndex]=sum*NumberOfSamples;
		}

		//****************************************************************************************************
		//------------------------------------------- Filter -------------------------------------------------
		//****************************************************************************************************

		public void CopyBuffer(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex==SourceBufferIndex)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
			for(int i=0;i<NumberOfSamples;i++)
				TargetBuffer[i]=SourceBuffer[i];

			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		public void SubAverage(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
			
			//Calculate Average Value of buffer

			Complex aver=new Complex(0,0);

			for(int i=0;i<NumberOfSamples;i++)
			{
				aver=aver+SourceBuffer[i];
			}
			// Complex mean over all N samples; subtracting it leaves zero in bin 0 of a later
			// transform.
			aver=aver/(new Complex(FNumberOfSamples,0));

			for(int i=0;i<NumberOfSamples;i++)
			{
				TargetBuffer[i]=SourceBuffer[i]-aver;
			}

			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		public void LowPass(int SourceBufferIndex, int TargetBufferIndex, int StartIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];

			// Walks the signed frequency indices -N/2 .. N/2-1 and zeroes every bin whose absolute
			// index reaches StartIndex. With N = 8 and StartIndex = 2, only slots 0, 1 and 7 keep
			// their values; StartIndex 0 clears everything.
			for(int i=(int)(-NumberOfSamples/2);i<NumberOfSamples/2;i++)
			{
				uint index=FrequencyIndexToIndex(i);
				if(Math.Abs(i)>=StartIndex)
					TargetBuffer[index]=new Complex(0,0);
				else
					TargetBuffer[index]=SourceBuffer[index];
			}
			// The target keeps the source's divisor, so GetSpectrum scales the filtered buffer the
			// same way as its source.
			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}
	
		public void ClearBuffer(int BufferIndex)
		{
			if(BufferIndex<0 || BufferIndex>=FNumberOfBuffers)
				return;

			Complex[] Buffer=Buffers[BufferIndex];
			for(uint i=0;i<NumberOfSamples;i++)
				Buffer[i] = new Complex(0,0);
			// Back to the N² default; both factors are cast to double so N×N cannot overflow uint.
			WSS[BufferIndex] = (double)FNumberOfSamples*(double)FNumberOfSamples;
		}

		//****************************************************************************************************
		//-------------------------------------- Transformations ---------------------------------------------
		//****************************************************************************************************

		public void Transpose()
		{
			// Treats the buffers as rows of a square matrix and swaps [i][j] with [j][i] above the
			// diagonal; the WSS entries are not exchanged.
			if(FNumberOfBuffers!=NumberOfSamples)
				return;
			for(int i=0;i<NumberOfSamples;i++)
			{
				for(int j=i+1;j<NumberOfSamples;j++)
				{
					Complex c=Buffers[i][j];
					Buffers[i][j]=Buffers[j][i];
					Buffers[j][i]=c;
				}
			}
		}

		public double GetSpectrum(int BufferIndex, int Index)
		{
			//Index=FFT-Index. Index>0 && Index<(NumberOfSamples/2-1) ist sinnvoll
			
			if(BufferIndex<0 || BufferIndex>=FNumberOfBuffers)
				return 0;
			if(Index<0 || Index>(FNumberOfSamples/2))
				return 0;

			Complex[] Buffer=Buffers[BufferIndex];

			double WSSFactor=1.0/WSS[BufferIndex];
			// Folds the two-sided spectrum into a one-sided one. For 0 < k < N/2 it adds the
			// powers of slot k and slot N-k; bins 0 and N/2 stand alone. With N = 8, Index 3 sums
			// slots 3 and 5. Every result is divided by WSS.
			if(Index>0 && Index<=(FNumberOfSamples/2-1))
				return WSSFactor*(norm(Buffer[Index])+norm(Buffer[FrequencyIndexToIndex(-Index)]));
			else if(Index==0)
				return WSSFactor*norm(Buffer[Index]);

			else if(Index==FNumberOfSamples/2)
				return WSSFactor*norm(Buffer[FNumberOfSamples/2]);
			return 0;
		}

		public double GetFrequencyFromIndex(int Index)
		{
			// Bin k sits at k·SampleRate/N, so with a rate of 1000 and N = 1024, index 512 maps to
			// 500.
			return 1.0/(NumberOfSamples*TimeStep)*Index;
		}

		public uint GetIndexFromFrequency(double Frequency)
		{
			// Rounds by adding 0.5 before truncation: 100 at rate 1000 with N = 1024 gives 102.4 +
			// 0.5, so index 102.
			return (uint)(Frequency*NumberOfSamples*TimeStep+0.5);
		}

		public double GetTimeFromIndex(int Index)
		{
			return TimeStep*Index;
		}

		public uint GetIndexFromTime(double Time)
		{
			// 0.0125 at a step of 0.001 gives 12.5 + 0.5, so index 13.
			return (uint)(Time/TimeStep+0.5);
		}

		//****************************************************************************************************
		//--------------------------------------- Buffer Helpers ---------------------------------------------
		//****************************************************************************************************

		public void CreateBuffers(int aNumberOfBuffers, int aNumberOfSamples)
		{
			if(aNumberOfBuffers<0 || aNumberOfSamples<0)
				throw new ArgumentException();

			// Clearing first also drops TempBuffer, which was sized for the previous N.
			deleteBuffers();
			FNumberOfBuffers=(uint)aNumberOfBuffers;
			FNumberOfSamples=(uint)aNumberOfSamples;

			Buffers=new List<Complex[]>();
			for(uint i=0;i<FNumberOfBuffers;i++)
				Buffers.Add(new Complex[FNumberOfSamples]);

			WSS=new double[FNumberOfBuffers];
			// ResetWSS loops over NumberOfBuffers, so WSS must be allocated and FNumberOfBuffers
			// set before it runs.
			ResetWSS();
		}

		private void ResetWSS()
		{
			// N² is the divisor for an unwindowed buffer, which equals a rectangular window whose
			// N squared weights of 1 sum to N, times N.
			for(uint i=0;i<NumberOfBuffers;i++)
				WSS[i]=FNumberOfSamples*(double)FNumberOfSamples;
		}

		private void deleteBuffers()
		{
			TempBuffer=null;

			Buffers=new List<Complex[]>();
			FNumberOfBuffers=0;
			FNumberOfSamples=0;
			WSS=new double[0];
		}

		//****************************************************************************************************
		//-------------------------------------- Fourier-Methods ---------------------------------------------
		//****************************************************************************************************

		public uint FrequencyIndexToIndex(int Index)
		{
			// Non-negative k stays k, and negative k wraps to N + k, so -3 becomes 5 for N = 8.
			if(Index>=0)
				return (uint)Index;
			else 
				return (uint)((int)NumberOfSamples+Index);
		}

		public void Fourier(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];

			if(TargetBufferIndex!=SourceBufferIndex)
			{
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
				for(uint i=0;i<NumberOfSamples;i++)
					TargetBuffer[i]=SourceBuffer[i];
			}

			// In nkNormAtBackTransformation mode only the back transform divides by N;
			// nkNormSymmetric uses 1/sqrt(N) each way and nkNoNorm
			// skips scaling.
			DoFFT(1.0, TargetBuffer);
			Complex normFactor=new Complex(1.0/NumberOfSamples, 0);
			if(NormKind==NormKind.nkNormSymmetric)
				normFactor=Complex.Sqrt(normFactor);
			if(NormKind==NormKind.nkNormSymmetric)
			{
				for(int i=0;i<NumberOfSamples;i++) TargetBuffer[i]*=normFactor;
			}
			// The target inherits the source's divisor, so a windowed signal keeps its window
			// scale through the transform.
			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		public void RealFourier(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];

			if(TargetBufferIndex!=SourceBufferIndex)
			{
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
				for(uint i=0;i<NumberOfSamples;i++)
					TargetBuffer[i]=SourceBuffer[i];
			}

			// Only the real parts of the samples reach realft; the upper half of the result is the
			// conjugate mirror of the lower half.
			DoRealFFT(1.0, TargetBuffer);
			Complex normFactor=new Complex(1.0/NumberOfSamples, 0);
			if(NormKind==NormKind.nkNormSymmetric)
				normFactor=Complex.Sqrt(normFactor);
			if(NormKind==NormKind.nkNormSymmetric)
			{
				for(int i=0;i<NumberOfSamples;i++) TargetBuffer[i]*=normFactor;
			}
			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		public void BackFourier(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];

			if(TargetBufferIndex!=SourceBufferIndex)
			{
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
				for(uint i=0;i<NumberOfSamples;i++)
					TargetBuffer[i]=SourceBuffer[i];
			}

			DoFFT(-1.0, TargetBuffer);
			Complex normFactor=new Complex(1.0/NumberOfSamples, 0);
			if(NormKind==NormKind.nkNormSymmetric)
				normFactor=Complex.Sqrt(normFactor);
			// With N = 8, nkNormAtBackTransformation multiplies by 1/8 here, so forward plus back
			// returns the original samples; nkNormSymmetric applies 1/√8 in each direction.
			if(NormKind==NormKind.nkNormSymmetric || NormKind==NormKind.nkNormAtBackTransformation)
			{
				for(int i=0;i<NumberOfSamples;i++) TargetBuffer[i]*=normFactor;
			}
			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		public void RealBackFourier(int SourceBufferIndex, int TargetBufferIndex)
		{
			if(SourceBufferIndex<0 || SourceBufferIndex>=FNumberOfBuffers)
				return;
			if(TargetBufferIndex<0 || TargetBufferIndex>=FNumberOfBuffers)
				return;

			Complex[] TargetBuffer=Buffers[TargetBufferIndex];

			if(TargetBufferIndex!=SourceBufferIndex)
			{
			Complex[] SourceBuffer=Buffers[SourceBufferIndex];
				for(uint i=0;i<NumberOfSamples;i++)
					TargetBuffer[i]=SourceBuffer[i];
			}

			DoRealFFT(-1.0, TargetBuffer);
			Complex normFactor=new Complex(1.0/NumberOfSamples, 0);
			if(NormKind==NormKind.nkNormSymmetric)
				normFactor=Complex.Sqrt(normFactor);
			if(NormKind==NormKind.nkNormSymmetric || NormKind==NormKind.nkNormAtBackTransformation)
			{
				for(int i=0;i<NumberOfSamples;i++) TargetBuffer[i]*=normFactor;
			}
			WSS[TargetBufferIndex]=WSS[SourceBufferIndex];
		}

		//FFT-Core
		private void DoFFT(double isign, Complex[] TargetBuffer)
		{
			// Works on the buffer as if it were a one-based interleaved real/imaginary array of
			// length 2N: odd position p addresses complex slot p/2, so positions 1, 3, 5 are slots
			// 0, 1, 2. The bit-reversal and butterfly loops give a DFT only when N is a power of
			// two.
			uint n=NumberOfSamples<<1;
			uint mmax, istep;
			uint j=1, ii;
			double theta, wtemp;
			Complex temp, w, wp;

			for(ii=1;ii<n;ii+=2)
			{
				if(j>ii)
				{
					temp=TargetBuffer[j/2];
					TargetBuffer[j/2]=TargetBuffer[ii/2];
					TargetBuffer[ii/2]=temp;
				}
				uint m=n>>1;
				while(m >= 2 && j>m)
				{
					j-=m;
					m>>=1;
				}
				j+=m;
			}
			mmax=2;
			while(n > mmax)
			{
				istep=mmax<<1;
				// Each butterfly stage spans mmax positions; the angle 2π/mmax takes its sign from
				// isign, which is +1 forward and -1 back.
				theta=isign*(6.283185307179586/mmax);
				wtemp=Math.Sin(0.5*theta);
				// wp = e^{iθ} - 1, written as (-2sin²(θ/2), sin θ) to keep precision for small
				// angles; w*wp + w then rotates w by θ at each step.
				wp=new Complex(-2.0*wtemp*wtemp, Math.Sin(theta));
				w=new Complex(1.0, 0.0);
				for(ii=1;ii<mmax;ii+=2)
				{
					uint i;
					for(i=ii;i<=n;i+=istep)
					{
						j=i+mmax;
						temp=w*TargetBuffer[j/2];
						TargetBuffer[j/2]=TargetBuffer[i/2]-temp;
						TargetBuffer[i/2]+=temp;
					}
					w=w*wp+w;
				}
				mmax=istep;
			}
		}

		/// <summary>
		/// Same algorithm as DoFFT on a plain double array: data[0] is unused, the real and
		/// imaginary parts of complex value k sit at 2k+1 and 2k+2, and nn counts complex values.
		/// </summary>
		private void four1(double[] data, ulong nn, double isign)
		{
			ulong n, mmax, m, j, istep, i;
			double wtemp, wr, wpr, wpi, wi, theta;

			n = nn<<1;
			j = 1;
			for(i=1;i<n;i+=2)
			{
				if(j > i)	
				{
					double h1, h2;
					h1= data[j]; h2=data[i];
					data[i]=h1; data[j]=h2;

					double h3, h4;
					h3=data[j+1]; h4=data[i+1];
					data[i+1]=h3; data[j+1]=h4;
				}
				m=n>>1;
				while (m >= 2 && j > m)
				{
					j -= m;
					m >>= 1;
				}
				j +=m;
			}
			mmax = 2;

			while (n > mmax)
			{
				istep = mmax<< 1;
				theta = isign * (6.28318530717959 / mmax);
				wtemp = Math.Sin(0.5 * theta);
				wpr = -2.0 * wtemp * wtemp;
				wpi = Math.Sin(theta);
				wr = 1.0;
				wi = 0.0;
				for (m = 1; m < mmax; m += 2) 
				{
					for (i = m; i <= n; i += istep) 
					{
						j =i + mmax;
						double tempr = wr * data[j] - wi*data[j+1];
						double tempi = wr * data[j+1] + wi*data[j];
						data[j] = data[i] - tempr;
						data[j+1] = data[i+1] - tempi;
						data[i] += tempr;
						data[i+1] += tempi;
					}
					// The inner assignment saves the old wr in wtemp because the next line still
					// needs it.
					wr = (wtemp = wr) * wpr - wi * wpi + wr;
					wi = wi * wpr + wtemp * wpi + wi;
				}
				mmax = istep;
			}
		}

		private void realft(double[] data, ulong n, double isign)
		{
			ulong i, i1, i2, i3, i4, np3;
			double c1 = 0.5, c2, h1r, h1i, h2r, h2i;
			double wr, wi, wpr, wpi, wtemp, theta;

			// Works on n/2 complex pairs: forward runs four1 first and then untangles, while
			// inverse untangles first and runs four1 last.
			theta = Math.PI / (double)(n >> 1);
			if (isign == 1.0) 
			{
				c2 = -0.5;
				four1(data, n>>1, 1.0);
			} 
			else 
			{
				c2 = 0.5; 
				theta = -theta;
			}
			wtemp = Math.Sin(0.5 * theta);
			wpr = -2.0*wtemp*wtemp;
			wpi = Math.Sin(theta);
			wr=1.0+wpr;
			wi=wpi;
			np3=n + 3;
			for(i=2;i<=n>>2;i++) 
			{
				// Index chain for the bin pair k and n/2 - k: with n = 8 and i = 2 it gives i1 =
				// 3, i2 = 4, i3 = 7, i4 = 8.
				i4=1+(i3=np3-(i2=1+(i1=i+i-1)));
				h1r = c1 * (data[i1] + data[i3]);
				h1i = c1 * (data[i2] - data[i4]);
				h2r = -c2 * (data[i2] + data[i4]);
				h2i=c2*(data[i1]-data[i3]);
				data[i1]=h1r+wr*h2r-wi*h2i;
				data[i2]=h1i+wr*h2i+wi*h2r;
				data[i3]=h1r-wr*h2r+wi*h2i;
				data[i4]=-h1i+wr*h2i+wi*h2r;

				wr=(wtemp=wr)*wpr-wi*wpi+wr;
				wi=wi*wpr+wtemp*wpi+wi;
			}

			if(isign == 1.0)
			{
				double t;
				// Forward output packs the real zero-frequency value into data[1] and the real
				// value at N/2 into data[2]; t holds the old data[1] for the difference.
				data[1] = (t = data[1]) + data[2];
				data[2] = t - data[2];
			} 
			else 
			{
				double t;
				data[1] = c1*((t=data[1])+data[2]);
				data[2] = c1*(t-data[2]);
				four1(data,n>>1, -1.0);
			}
		}

		private void DoRealFFT(double isign, Complex[] TargetBuffer)
		{
			// Allocated once and reused; the extra element serves realft's one-based indexing.
			if(TempBuffer==null)
				TempBuffer=new double[NumberOfSamples+1];

			if(isign==1.0)
			{
				for(int i=0;i<NumberOfSamples;i++)
					TempBuffer[i+1]=TargetBuffer[i].Real;
			}
			else
			{
				// Packs bins 1 .. N/2-1 in the layout realft returns, then the real parts of bins
				// 0 and N/2 into slots 1 and 2; the upper half of the buffer is not read.
				for(int i=1;i<NumberOfSamples/2;i++)
				{
					TempBuffer[2*i+1]=TargetBuffer[i].Real;
					TempBuffer[2*i+2]=TargetBuffer[i].Imaginary;
				}
				TempBuffer[1]=TargetBuffer[0].Real;
				TempBuffer[2]=TargetBuffer[NumberOfSamples/2].Real;
			}

			realft(TempBuffer, NumberOfSamples, isign);

			if(isign==1.0)
			{
				for(int i=1;i<NumberOfSamples/2;i++)
				{
					TargetBuffer[i]=new Complex(TempBuffer[2*i+1], TempBuffer[2*i+2]);
					// The upper half is filled with the complex conjugates of the lower half, as
					// for any real input.
					TargetBuffer[NumberOfSamples-i]=Complex.Conjugate(TargetBuffer[i]);
				}
				TargetBuffer[0]=new Complex(TempBuffer[1],0);
				TargetBuffer[NumberOfSamples/2]=new Complex(TempBuffer[2], 0);
			}			
			else
			{
				// The inverse realft leaves samples at N/2 times their scale, and doubling makes
				// that N, the same factor the complex back transform leaves before its 1/N.
				for(int i=0;i<NumberOfSamples;i++)
					TargetBuffer[i]=new Complex(TempBuffer[i+1]*2.0, 0);
			}

		}
	}
}
