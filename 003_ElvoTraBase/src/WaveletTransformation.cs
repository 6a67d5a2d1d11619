/*
 * Performs a multi-level discrete wavelet transform on float data and its inverse, using a filter
 * chosen by WaveletKind and a boundary policy for reads outside the data. Setting properties and
 * calling Init builds the filter and a list of per-level WaveletArray buffers whose sizes follow a
 * padding rule. CreateBufferInfo clones those buffers together with the settings. CalculateWT
 * fills such a buffer level by level, each level reading the approximation of the level before,
 * and CalculateReverseWT walks the levels back down to rebuild the data. Init must run before any
 * transform, and CalculateWT must run before CalculateReverseWT, since each checks a flag the
 * earlier step sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    public class WaveletTransformation
    {
        private WaveletKind waveletKind;
        private int         numberOfDataValues;
        private int         numberOfIterations;
        private WaveletBoundaryPolicy waveletBoundaryPolicy;
        /// <summary>
        /// Number of levels the padding rule allows for the current data size and filter.
        /// CalculateMaxIterations sets it, and CalculateArrays builds exactly this many level
        /// buffers. CalculateSizeOfPropertyArray recounts it by its own size rule, and
        /// CalculateAndFillPropertyArrayWT then uses the field as its loop bound.
        /// </summary>
        private int waveletFilterMaxIterations;
        private bool invertWaveletFilter;
        readonly private List<WaveletArray> WaveletArrayList;
        /// <summary>
        /// Set once by Init and never cleared. Until then the property setters only store values,
        /// and no level buffers exist.
        /// </summary>
        private bool Initialized = false;
        /// <summary>
        /// Cleared whenever the level buffers are rebuilt and set at the end of CalculateWT. As a
        /// result, CalculateReverseWT refuses to run after a settings change until a new forward
        /// transform has run.
        /// </summary>
        private bool Calculated = false;

        public WaveletKind WaveletKind
        {
            get { return waveletKind; }
            // Changing the kind rebuilds the filter at once, because the filter length drives
            // every size calculation. The level buffers are rebuilt only after Init.
            set { if (waveletKind != value) { waveletKind = value; CalculateWaveletFilter(); if (Initialized) CalculateArrays(); } }
        }

        public int NumberOfDataValues
        {
            get { return numberOfDataValues; }
            // After Init, a new size rebuilds the level buffers. A size smaller than the filter
            // length makes that rebuild throw from CalculateMaxIterations.
            set { if (numberOfDataValues != value) { numberOfDataValues = value; if (Initialized) CalculateArrays(); } }
        }

        public int NumberOfIterations
        {
            get { return numberOfIterations; }
            // Stored as at least 1, so setting 0 or a negative value keeps 1. It only caps how
            // many levels the transforms compute; the buffers always cover all
            // WaveletFilterMaxIterations levels.
            set { if (numberOfIterations != value) { numberOfIterations = System.Math.Max(1, value); if (Initialized) CalculateArrays(); } }
        }

        public WaveletBoundaryPolicy WaveletBoundaryPolicy
        {
            get { return waveletBoundaryPolicy; }
            // The policy only changes how out-of-range indexes are read during the transforms, so
            // the buffer sizes stay valid and nothing is rebuilt.
            set { if (waveletBoundaryPolicy != value) { waveletBoundaryPolicy = value; } }
        }

        public int WaveletFilterMaxIterations
        {
            get { return waveletFilterMaxIterations; }
            // Writable from outside, but CalculateArrays overwrites the value on each rebuild.
            set { if (waveletFilterMaxIterations != value) { waveletFilterMaxIterations = value; } }
        }

        public bool InvertWaveletFilter
        {
            get { return invertWaveletFilter; }
            // Reversing the coefficient order also changes the derived detail filter, so the whole
            // filter is rebuilt.
            set { if (invertWaveletFilter != value) { invertWaveletFilter = value; CalculateWaveletFilter(); if (Initialized) CalculateArrays(); } }
        }

        /// <summary>
        /// Holds the low-pass coefficients in ApproxArray and the derived high-pass coefficients in
        /// DetailArray. The size-1 placeholder is replaced in the constructor before any use.
        /// </summary>
        WaveletArray WaveletFilter = new WaveletArray(1);

        public WaveletTransformation()
        {
            WaveletArrayList = new List<WaveletArray>();
            waveletKind = WaveletKind.Haar;
            CalculateWaveletFilter();
            // -1 marks the size as unset, so Init throws until a positive value is assigned.
            numberOfDataValues = -1;
            numberOfIterations = 1;
            waveletBoundaryPolicy = WaveletBoundaryPolicy.PeriodicMirror;
        }

        public void Init()
        {
            if (numberOfDataValues <= 0)
                throw new System.Exception("TWaveletTransformation::Init failed: not all properties set !");

            // The flag is set before CalculateArrays so that later setters keep the buffers in
            // step with the settings. If CalculateArrays throws here, the flag stays true.
            this.Initialized = true;
            CalculateArrays();
        }

        /// <summary>
        /// Replaces WaveletFilter with the fixed coefficient table for waveletKind, reverses it if
        /// requested, then derives the detail coefficients from it. The table length differs per
        /// kind and feeds every size and index offset in the transforms.
        /// </summary>
        private void CalculateWaveletFilter()
        {
            switch (waveletKind)
            {
                case WaveletKind.Haar:
                    {
                        WaveletFilter = new WaveletArray(2);

                        // Both Haar coefficients equal 1/√2 ≈ 0.7071, so a pair (a, b) gives the
                        // approximation (a + b)/√2.
                        WaveletFilter.ApproxArray[0] =  1 / (float)System.Math.Sqrt(2);
                        WaveletFilter.ApproxArray[1] =  1 / (float)System.Math.Sqrt(2);

                        break;
                    }
                case WaveletKind.Daubechie4:
                    {
                        WaveletFilter = new WaveletArray(8);

                        WaveletFilter.ApproxArray[0] = 0.23037781330885523f;
                        WaveletFilter.ApproxArray[1] = 0.71484657055254153f;
                        WaveletFilter.ApproxArray[2] = 0.63088076792959036f;
                        WaveletFilter.ApproxArray[3] = -0.027983769416983849f;
                        WaveletFilter.ApproxArray[4] = -0.18703481171888114f;
                        WaveletFilter.ApproxArray[5] = 0.030841381835986965f;
                        WaveletFilter.ApproxArray[6] = 0.032883011666982945f;
                        WaveletFilter.ApproxArray[7] = -0.010597401784997278f;

                        break;
                    }
                case WaveletKind.Daubechie8:
                    {
                        WaveletFilter = new WaveletArray(16);

                        WaveletFilter.ApproxArray[0] = 0.054415842243081609f;
                        WaveletFilter.ApproxArray[1] = 0.31287159091446592f;
                        WaveletFilter.ApproxArray[2] = 0.67563073629801285f;
                        WaveletFilter.ApproxArray[3] = 0.58535468365486909f;
                        WaveletFilter.ApproxArray[4] = -0.015829105256023893f;
                        WaveletFilter.ApproxArray[5] = -0.2840155429624281f;
                        WaveletFilter.ApproxArray[6] =  0.00047248457399797254f;
                        WaveletFilter.ApproxArray[7] = 0.128747426620186f;
                        WaveletFilter.ApproxArray[8] = -0.017369301002022108f;
                        WaveletFilter.ApproxArray[9] = -0.044088253931064719f;
                        WaveletFilter.ApproxArray[10] = 0.013981027917015516f;
                        WaveletFilter.ApproxArray[11] = 0.008746094047015655f;
                        WaveletFilter.ApproxArray[12] = -0.0048703529934518096f;
                        WaveletFilter.ApproxArray[13] = -0.00039174037337694705f;
                        WaveletFilter.ApproxArray[14] = 0.00067544940645056936f;
                        WaveletFilter.ApproxArray[15] = -0.00011747678400228192f;

                        break;
                    }
                case WaveletKind.Daubechie16:
                    {
                        WaveletFilter = new WaveletArray(32);

                        WaveletFilter.ApproxArray[0] = 0.0031892209253436892f;
                        WaveletFilter.ApproxArray[1] = 0.034907712508949541f;
                        WaveletFilter.ApproxArray[2] = 0.16506428678881153f;
                        WaveletFilter.ApproxArray[3] = 0.43031272478300857f;
                        WaveletFilter.ApproxArray[4] = 0.63735634529889309f;
                        WaveletFilter.ApproxArray[5] = 0.44029024362065612f;
                        WaveletFilter.ApproxArray[6] = -0.089751089122726557f;
                        WaveletFilter.ApproxArray[7] = -0.32706331486859025f;
                        WaveletFilter.ApproxArray[8] = -0.027918207913011986f;
                        WaveletFilter.ApproxArray[9] =  0.21119069452810637f;
                        WaveletFilter.ApproxArray[10] =  0.027340263488062086f;
                        WaveletFilter.ApproxArray[11] =  -0.13238830608498967f;
                        WaveletFilter.ApproxArray[12] = -0.0062397228675647546f;
                        WaveletFilter.ApproxArray[13] = 0.075924229292933299f;
                        WaveletFilter.ApproxArray[14] = -0.0075889738494951693f;
                        WaveletFilter.ApproxArray[15] = -0.036888396992939797f;
                        WaveletFilter.ApproxArray[16] = 0.010297659232927177f;
                        WaveletFilter.ApproxArray[17] = 0.013993768859843242f;
                        WaveletFilter.ApproxArray[18] = -0.0069900146057340632f;
                        WaveletFilter.ApproxArray[19] = -0.0036442796110060993f;
                        WaveletFilter.ApproxArray[20] = 0.0031280234471845456f;
                        WaveletFilter.ApproxArray[21] = 0.00040789698084934395f;
                        WaveletFilter.ApproxArray[22] = -0.00094102177420009672f;
                        WaveletFilter.ApproxArray[23] = 0.00011424152003843179f;
                        WaveletFilter.ApproxArray[24] = 0.00017478724522506807f;
                        WaveletFilter.ApproxArray[25] = -6.1035963718187539e-005f;
                        WaveletFilter.ApproxArray[26] = -1.3945668564754271e-005f;
                        WaveletFilter.ApproxArray[27] = 1.1336608735892958e-005f;
                        WaveletFilter.ApproxArray[28] = -1.0435713822977354e-006f;
                        WaveletFilter.ApproxArray[29] = -7.3636566813553563e-007f;
                        WaveletFilter.ApproxArray[30] = 2.3087840868545578e-007f;
                        WaveletFilter.ApproxArray[31] = -2.1093395998232897e-008f;

                        break;
                    }
                case WaveletKind.Symlet2:
                    {
                        WaveletFilter = new WaveletArray(4);

                        WaveletFilter.ApproxArray[0] = 0.48296291314469025f;
                        WaveletFilter.ApproxArray[1] = 0.83651630373746899f;
                        WaveletFilter.ApproxArray[2] = 0.22414386804185735f;
                        WaveletFilter.ApproxArray[3] = -0.12940952255092145f;

                        break;
                    }
                case WaveletKind.Symlet4:
                    {
                        WaveletFilter = new WaveletArray(8);

                        WaveletFilter.ApproxArray[0] = 0.032223100604042702f;
                        WaveletFilter.ApproxArray[1] = -0.012603967262037833f;
                        WaveletFilter.ApproxArray[2] = -0.099219543576847216f;
                        WaveletFilter.ApproxArray[3] =  0.29785779560527736f;
                        WaveletFilter.ApproxArray[4] =  0.80373875180591614f;
                        WaveletFilter.ApproxArray[5] =  0.49761866763201545f;
                        WaveletFilter.ApproxArray[6] =  -0.029635527645998051f;
                        WaveletFilter.ApproxArray[7] = -0.075765714789273325f;

                        break;
                    }
                case WaveletKind.Symlet8:
                    {
                        WaveletFilter = new WaveletArray(16);

                        WaveletFilter.ApproxArray[0] = 0.0018899503327594609f;
                        WaveletFilter.ApproxArray[1] = -0.00030292051472413308f;
                        WaveletFilter.ApproxArray[2] =  -0.014952258337048231f;
                        WaveletFilter.ApproxArray[3] = 0.0038087520138906151f;
                        WaveletFilter.ApproxArray[4] = 0.049137179673607506f;
                        WaveletFilter.ApproxArray[5] =  -0.027219029917056003f;
                        WaveletFilter.ApproxArray[6] = -0.051945838107881800f;
                        WaveletFilter.ApproxArray[7] = 0.36444189483617895f;
                        WaveletFilter.ApproxArray[8] =  0.77718575170052351f;
                        WaveletFilter.ApproxArray[9] =  0.48135965125837221f;
                        WaveletFilter.ApproxArray[10] =  -0.061273359067658524f;
                        WaveletFilter.ApproxArray[11] = -0.14329423835080971f;
                        WaveletFilter.ApproxArray[12] =  0.0076074873249176054f;
                        WaveletFilter.ApproxArray[13] = 0.031695087811492981f;
                        WaveletFilter.ApproxArray[14] = -0.00054213233180001065f;
                        WaveletFilter.ApproxArray[15] = -0.0033824159510061256f;

                        break;
                    }
                case WaveletKind.Symlet16:
                    {
                        WaveletFilter = new WaveletArray(32);

                        WaveletFilter.ApproxArray[0] = -1.0797982e-05f;
                        WaveletFilter.ApproxArray[1] = -5.396483e-06f;
                        WaveletFilter.ApproxArray[2] =  0.00016545679f;
                        WaveletFilter.ApproxArray[3] = 3.6565925e-05f;
                        WaveletFilter.ApproxArray[4] =  -0.0013387206f;
                        WaveletFilter.ApproxArray[5] =  -0.00022211648f;
                        WaveletFilter.ApproxArray[6] = 0.0069377613f;
                        WaveletFilter.ApproxArray[7] = 0.0013598447f;
                        WaveletFilter.ApproxArray[8] =  -0.024952758f;
                        WaveletFilter.ApproxArray[9] =  -0.0035102752f;
                        WaveletFilter.ApproxArray[10] = 0.07803785f;
                        WaveletFilter.ApproxArray[11] = 0.03072114f;
                        WaveletFilter.ApproxArray[12] =  -0.1595922f;
                        WaveletFilter.ApproxArray[13] =  -0.0540406f;
                        WaveletFilter.ApproxArray[14] = 0.4753428f;
                        WaveletFilter.ApproxArray[15] = 0.756525f;
                        WaveletFilter.ApproxArray[16] =  0.39712292f;
                        WaveletFilter.ApproxArray[17] = -0.03457423f;
                        WaveletFilter.ApproxArray[18] = -0.06698305f;
                        WaveletFilter.ApproxArray[19] = 0.03233309f;
                        WaveletFilter.ApproxArray[20] = 0.0048692743f;
                        WaveletFilter.ApproxArray[21] = -0.031051204f;
                        WaveletFilter.ApproxArray[22] = -0.0031265172f;
                        WaveletFilter.ApproxArray[23] = 0.012666732f;
                        WaveletFilter.ApproxArray[24] = 0.000718212f;
                        WaveletFilter.ApproxArray[25] = -0.0038809122f;
                        WaveletFilter.ApproxArray[26] = -0.00010844562f;
                        WaveletFilter.ApproxArray[27] = 0.0008523547f;
                        WaveletFilter.ApproxArray[28] = 2.8078583e-05f;
                        WaveletFilter.ApproxArray[29] = -0.00010943148f;
                        WaveletFilter.ApproxArray[30] = -3.1135564e-06f;
                        WaveletFilter.ApproxArray[31] = 6.230007e-06f;

                        break;
                    }
                default:
                    {
                        // Any kind without a table throws here, leaving the previous filter in
                        // place.
                        throw new System.Exception("TWaveletTransformation: Unknown Wavelet Kind !");
                    }
            }

            // The copy is needed because an in-place reversal would read positions the loop has
            // already overwritten; coefficients [c0, c1, c2, c3] become [c3, c2, c1, c0].
            if (this.invertWaveletFilter == true)
            {
                float[] tmpArray = new float[this.WaveletFilter.ArraySize];
                for (int i = 0; i < this.WaveletFilter.ArraySize; i++)
                    tmpArray[i] = this.WaveletFilter.ApproxArray[i];

                for (int i = 0; i < this.WaveletFilter.ArraySize; i++)
                    this.WaveletFilter.ApproxArray[i] = tmpArray[this.WaveletFilter.ArraySize - 1 - i];
            }

            this.CalculateWaveletFilterDetailArray();
        }

        /// <summary>
        /// Builds the high-pass filter by reversing the approximation coefficients and alternating
        /// their signs: DetailArray[n-1-i] = (-1)^(i+1) · ApproxArray[i] for n coefficients. For
        /// Haar, i = 0 gives DetailArray[1] = -1/√2 and i = 1 gives DetailArray[0] = +1/√2, so a
        /// pair (a, b) gives the detail (a - b)/√2.
        /// </summary>
        private void CalculateWaveletFilterDetailArray()
        {
            float p = -1;
            for (int i = 0; i < this.WaveletFilter.ArraySize; i++)
            {
                this.WaveletFilter.DetailArray[this.WaveletFilter.ArraySize - 1 - i] = p * this.WaveletFilter.ApproxArray[i];
                p = -p;
            }
        }

        /// <summary>
        /// Rebuilds the per-level buffer list: level i holds the size reached after i + 1
        /// applications of the padding rule. For example, Haar with 8 values gives buffers of 4, 2
        /// and 1. Clearing Calculated blocks the reverse transform until a forward transform runs
        /// on the new layout.
        /// </summary>
        private void CalculateArrays()
        {
            Calculated = false;

            this.CalculateMaxIterations();

            // Clearing first keeps the list at exactly WaveletFilterMaxIterations entries instead
            // of appending to the previous layout.
            this.WaveletArrayList.Clear();

            int WaveletFilterSize = this.WaveletFilter.ArraySize;

            int aDataSize = numberOfDataValues;
            for (int i = 0; i < this.WaveletFilterMaxIterations; i++)
            {
                aDataSize = this.GetDataSizeForMirrorPadding(aDataSize, WaveletFilterSize);

                WaveletArray tmpArray = new WaveletArray(aDataSize);
                this.WaveletArrayList.Add(tmpArray);
            }
        }

        /// <summary>
        /// Counts how often the padding rule can shrink the size while the size is still at least
        /// the filter length. With 100 values and an 8-tap filter the sizes run 100, 53, 30, 18,
        /// 12, 9, 8, 7, giving 7 levels. A data size below the filter length gives 0 levels and
        /// throws.
        /// </summary>
        private void CalculateMaxIterations()
        {
            int WaveletFilterSize = this.WaveletFilter.ArraySize;
            int aDataSize = this.numberOfDataValues;
            this.WaveletFilterMaxIterations = 0;

            while (aDataSize >= WaveletFilterSize)
            {
                aDataSize = this.GetDataSizeForMirrorPadding(aDataSize, WaveletFilterSize);
                this.WaveletFilterMaxIterations++;
            }
            if (this.WaveletFilterMaxIterations == 0) throw new System.Exception("WaveletFilterMaxIterations = 0 !");
        }

        /// <summary>
        /// Rounds an odd size up to even, then returns (n + f - 2)/2 for n values and f taps. This
        /// is the number of stride-2 outputs when f - 2 padding values are allowed per side.
        /// Example: 53 values with 8 taps become 54, then (54 + 6)/2 = 30.
        /// </summary>
        private int GetDataSizeForMirrorPadding(int aCurrentDataSize, int aFilterSize)
        {
            if ((aCurrentDataSize % 2) != 0)
                aCurrentDataSize++;

            return (aCurrentDataSize + 2 * (aFilterSize - 2) - (aFilterSize - 2)) / 2;
        }

        /// <summary>
        /// Variant of the padding rule used by the detail-extraction path: an odd size is rounded
        /// down, and the padding depends on (f/4)·2. For 4, 8, 16 and 32 taps this reduces to (n +
        /// 2)/2, so 100 values give 51. For 2 taps it is (n + 4)/2.
        /// </summary>
        private int GetDataSizeForPropertyArray(int aCurrentDataSize, int aFilterSize)
        {
            if ((aCurrentDataSize % 2) != 0)
                aCurrentDataSize--;

            int nullzaehler = aFilterSize / 4;
            nullzaehler *= 2;

            return (aCurrentDataSize + 2 * (aFilterSize - nullzaehler) - (aFilterSize - 2)) / 2;
        }

        /// <summary>
        /// Returns the total number of detail values produced on levels
        /// StartIteration..StopIteration (zero-based, inclusive) under the rule above. With 100
        /// values and 8 taps the sizes are 51, 26, 14, 8, 5, so levels 1 to 2 give 26 + 14 = 40. It
        /// also leaves WaveletFilterMaxIterations at this rule's level count (5 here), replacing
        /// the value CalculateArrays computed.
        /// </summary>
        private int CalculateSizeOfPropertyArray(int StartIteration, int StopIteration)
        {
            int WaveletFilterSize = this.WaveletFilter.ArraySize;
            int aDataSize = this.numberOfDataValues;
            this.WaveletFilterMaxIterations = 0;
            int counter = 0;
            while (aDataSize >= WaveletFilterSize)
            {
                aDataSize = this.GetDataSizeForPropertyArray(aDataSize, WaveletFilterSize);
                if (this.WaveletFilterMaxIterations >= StartIteration && this.WaveletFilterMaxIterations <= StopIteration)
                    counter += aDataSize;
                this.WaveletFilterMaxIterations++;
            }
            if (this.WaveletFilterMaxIterations == 0) throw new System.Exception("WaveletFilterMaxIterations = 0 !");
            return counter;
        }

        /// <summary>
        /// Works in two calls that share the ref arrays. With SourceArray null, it only sizes and
        /// allocates SourceArray, TargetArray and PropertyArray, then returns. The second call
        /// reads NumberOfDataValues inputs from the start of SourceArray and writes the detail
        /// coefficients of levels StartIteration..StopIteration into PropertyArray, level after
        /// level. Both work arrays are overwritten, since the loop alternates between them.
        /// </summary>
        private void CalculateAndFillPropertyArrayWT(int StartIteration, int StopIteration, ref float[] PropertyArray, ref int PropertyArraySize, ref float[] SourceArray, ref float[] TargetArray)
        {
            if (Initialized == false) throw new System.Exception("WaveletTransformation::Calculate: not initialized !!");

            if (this.NumberOfIterations < 1)
                return;

            if (SourceArray == null)
            {
                PropertyArraySize = this.CalculateSizeOfPropertyArray(StartIteration, StopIteration);

                // Each work array holds one level's approximation and detail halves side by side,
                // so twice the first level's output size covers every level and the input. For
                // example, 100 values with 8 taps give 2 · 51 = 102 floats.
                int size = 2 * this.GetDataSizeForPropertyArray(this.NumberOfDataValues, WaveletFilter.ArraySize);

                SourceArray = new float[size];
                TargetArray = new float[size];

                PropertyArray = new float[PropertyArraySize];
                return;
            }

            float[] s = SourceArray;
            int aDataSize = this.NumberOfDataValues;

            int aTargetSize = this.GetDataSizeForPropertyArray(this.NumberOfDataValues, WaveletFilter.ArraySize);

            float[] t = TargetArray;
            float[] p = PropertyArray;

            // nullzaehler shifts the filter window: the first output reads from index -(f -
            // nullzaehler), which is -4 for 8 taps and -2 for 2 taps.
            int nullzaehler = this.WaveletFilter.ArraySize / 4;
            nullzaehler *= 2;
            int j = 0;

            // Stops after StopIteration because deeper levels would not be copied. The other bound
            // is the field value that the first call set through CalculateSizeOfPropertyArray.
            for (int compute_iteration = 0; compute_iteration < this.waveletFilterMaxIterations && compute_iteration <= StopIteration; compute_iteration++)
            {
                // Zeroing is required because the outputs accumulate with += and the buffer still
                // holds an older level.
                for (int tzaehler = 0; tzaehler < (aTargetSize * 2); tzaehler++)
                    t[tzaehler] = 0;

                int tIndex = 0;
                for (int DataIndex = 0; DataIndex < aTargetSize * 2; DataIndex += 2)
                {
                    for (int FilterIndex = 0; FilterIndex < this.WaveletFilter.ArraySize; FilterIndex++)
                    {
                        int IndexInDataArray = -(this.WaveletFilter.ArraySize - nullzaehler) + DataIndex + FilterIndex;

                        float CurrentValueFromDataArray;

                        switch (waveletBoundaryPolicy)
                        {
                            case WaveletBoundaryPolicy.Periodic:
                                {
                                    CurrentValueFromDataArray = s[ArrayIndexBorderCalculator.ConvertIndexToPeriodicInterval(IndexInDataArray, aDataSize)];
                                    break;
                                }
                            case WaveletBoundaryPolicy.PeriodicMirror:
                                {
                                    CurrentValueFromDataArray = s[ArrayIndexBorderCalculator.ConvertIndexToMirrorPeriodicInterval(IndexInDataArray, aDataSize)];
                                    break;
                                };
                            case WaveletBoundaryPolicy.PeriodicPointReflection:
                                {
                                    CurrentValueFromDataArray = ArrayIndexBorderCalculator.GetValueFromArrayPointReflection(s, IndexInDataArray, aDataSize);
                                    break;
                                }
                            case WaveletBoundaryPolicy.ContinueBorder:
                                {
                                    CurrentValueFromDataArray = ArrayIndexBorderCalculator.GetValueFromArrayContinueBorder(s, IndexInDataArray, aDataSize);
                                    break;
                                }
                            default:
                                throw new System.Exception("TWaveletTransformation::FWaveletBoundaryPolicy has unknown value !");
                        }

                        // Approximations fill t[0..aTargetSize) and details fill
                        // t[aTargetSize..2·aTargetSize). After the swap, the next level reads only
                        // the approximation half as its input.
                        t[tIndex] += CurrentValueFromDataArray * this.WaveletFilter.ApproxArray[FilterIndex];
                        t[aTargetSize + tIndex] += CurrentValueFromDataArray * this.WaveletFilter.DetailArray[FilterIndex];
                    }
                    tIndex++;
                }
                //copy current detail coefficients into property array
                if (compute_iteration >= StartIteration && compute_iteration <= StopIteration)
                {
                    // j carries on across levels, so the selected levels are packed back to back
                    // in PropertyArray in level order.
                    for (int k = 0; k < aTargetSize; k++)
                        (p[j++]) = t[aTargetSize + k];
                }

                // The output size becomes the next input size, and the swap turns this level's
                // output buffer into the next level's source.
                aDataSize = aTargetSize;
                aTargetSize = this.GetDataSizeForPropertyArray(aTargetSize, this.WaveletFilter.ArraySize);

                float[] swap = t;
                t = s;
                s = swap;
            }
        }

        /// <summary>
        /// Forward transform into the caller's buffer: each level writes its approximation and
        /// detail into WaveletBufferInfo.WaveletArrayList[level], whose ArraySize sets how many
        /// outputs are computed. Level 0 reads NumberOfDataValues values from DataArray starting at
        /// aDataOffset, and each later level reads the previous level's approximation. A buffer
        /// with fewer levels than the loop reaches makes the list index throw.
        /// </summary>
        public void CalculateWT(float[] DataArray, WaveletBufferInfo WaveletBufferInfo, int aDataOffset = 0) //WaveletBufferInfo: calculated WT
        {
            if (Initialized == false) throw new System.Exception("WaveletTransformation::Calculate: not initialized !!");

            if (this.NumberOfIterations < 1)
                return;

            // Computes min(NumberOfIterations, WaveletFilterMaxIterations) levels; deeper buffers
            // keep whatever they already held.
            for (int compute_iteration = 0; compute_iteration < numberOfIterations && compute_iteration < waveletFilterMaxIterations; compute_iteration++)
            {
                WaveletArray CurrentArray = WaveletBufferInfo.WaveletArrayList[compute_iteration];

                int aDataOffsetIfAny = 0;

                float[] aCurrentDataArray;
                int aDataSize;

                if (compute_iteration == 0)
                {
                    aCurrentDataArray = DataArray;
                    aDataSize = numberOfDataValues;
                    aDataOffsetIfAny = aDataOffset;
                    // Array.Copy throws if DataArray has fewer than aDataOffset +
                    // NumberOfDataValues entries. The copy is allocated anew on each call.
                    if (aDataOffset != 0 && (waveletBoundaryPolicy == WaveletBoundaryPolicy.PeriodicPointReflection || waveletBoundaryPolicy == WaveletBoundaryPolicy.ContinueBorder))
                    {
                        aCurrentDataArray = new float[aDataSize];
                        Array.Copy(DataArray, aDataOffset, aCurrentDataArray, 0, aDataSize);
                        aDataOffsetIfAny = 0;
                    }
                }
                else
                {
                    WaveletArray WavletArray = WaveletBufferInfo.WaveletArrayList[compute_iteration - 1];
                    aCurrentDataArray = WavletArray.ApproxArray;
                    aDataSize = WavletArray.ArraySize;
                }

                // Cleared because every output is summed with +=, and the buffer may hold results
                // from an earlier call.
                for (int tzaehler = 0; tzaehler < CurrentArray.ArraySize; tzaehler++)
                {
                    CurrentArray.ApproxArray[tzaehler] = 0;
                    CurrentArray.DetailArray[tzaehler] = 0;
                }
                int tIndex = 0;
                for (int DataIndex = 0; DataIndex < CurrentArray.ArraySize * 2; DataIndex += 2)
                {
                    for (int FilterIndex = 0; FilterIndex < this.WaveletFilter.ArraySize; FilterIndex++)
                    {
                        // Output k starts its window at 2k - (f - 2). For Haar that means indexes
                        // 2k and 2k + 1, so only an odd final pair reaches past the data. Longer
                        // filters also read f - 2 positions before the start, and these reads go
                        // through the boundary policy.
                        int IndexInDataArray = -(this.WaveletFilter.ArraySize - 2) + DataIndex + FilterIndex;

                        float CurrentValueFromDataArray;

                        switch (waveletBoundaryPolicy)
                        {
                            case WaveletBoundaryPolicy.Periodic:
                                {
                                    // The offset is added after the index mapping here; the two
                                    // value-getter policies read a copy of the data range, so
                                    // their offset is zero.
                                    CurrentValueFromDataArray = aCurrentDataArray[aDataOffsetIfAny + ArrayIndexBorderCalculator.ConvertIndexToPeriodicInterval(IndexInDataArray, aDataSize)];
                                    break;
                                }
                            case WaveletBoundaryPolicy.PeriodicMirror:
                                {
                                    CurrentValueFromDataArray = aCurrentDataArray[aDataOffsetIfAny + ArrayIndexBorderCalculator.ConvertIndexToMirrorPeriodicInterval(IndexInDataArray, aDataSize)]; break;
                                }
                            case WaveletBoundaryPolicy.PeriodicPointReflection:
                                {
                                    CurrentValueFromDataArray = ArrayIndexBorderCalculator.GetValueFromArrayPointReflection(aCurrentDataArray, IndexInDataArray + aDataOffsetIfAny, aDataSize);
                                    break;
                                }
                            case WaveletBoundaryPolicy.ContinueBorder:
                                {
                                    CurrentValueFromDataArray = ArrayIndexBorderCalculator.GetValueFromArrayContinueBorder(aCurrentDataArray, IndexInDataArray + aDataOffsetIfAny, aDataSize);
                                    break;
                                }
                            default:
                                throw new System.Exception("TWaveletTransformation::FWaveletBoundaryPolicy has unknown value !");
                        }

                        CurrentArray.ApproxArray[tIndex] += CurrentValueFromDataArray * this.WaveletFilter.ApproxArray[FilterIndex];
                        CurrentArray.DetailArray[tIndex] += CurrentValueFromDataArray * this.WaveletFilter.DetailArray[FilterIndex];
                    }
                    tIndex++;
                }
            }
            // Set only after all levels finish, so an exception midway leaves CalculateReverseWT
            // blocked.
            Calculated = true;
        }

        /// <summary>
        /// Inverse transform: from the deepest computed level down, each level's approximation and
        /// detail are spread back through the filters into the previous level's ApproxArray, or
        /// into FinalTargetArray at level 0. The buffer's lower approximation arrays are therefore
        /// overwritten by their reconstructions, while all detail arrays stay unchanged.
        /// </summary>
        public void CalculateReverseWT(float[] FinalTargetArray, WaveletBufferInfo WaveletBufferInfo)
        {
            if (Calculated == false) throw new System.Exception("TWaveletTransformation::CalculateReverseWT: WT not calculated !");

            if (this.NumberOfIterations < 1)
                return;

            // Starts at the same deepest level that CalculateWT computed, so the two directions
            // cover matching levels.
            for (int compute_iteration = System.Math.Min(numberOfIterations, waveletFilterMaxIterations) - 1; compute_iteration >= 0; compute_iteration--)
            {
                WaveletArray CurrentArray = WaveletBufferInfo.WaveletArrayList[compute_iteration];

                int aCurrentDataSize = CurrentArray.ArraySize;

                float[] aCurrentDataArray;
                int aDataSize;

                if (compute_iteration == 0)
                {
                    aCurrentDataArray = FinalTargetArray;
                    aDataSize = numberOfDataValues;
                }
                else
                {
                    WaveletArray WavletArray = WaveletBufferInfo.WaveletArrayList[compute_iteration - 1];
                    aCurrentDataArray = WavletArray.ApproxArray;
                    aDataSize = WavletArray.ArraySize;
                }

                // The target is cleared first because each coefficient adds into up to f positions
                // and neighbouring coefficients overlap.
                for (int i = 0; i < aDataSize; i++)
                    aCurrentDataArray[i] = 0;

                int tIndex = 0;

                for (int DataIndex = 0; DataIndex < aCurrentDataSize; DataIndex++)
                {
                    float CurrentDataValueApproximation = CurrentArray.ApproxArray[DataIndex];
                    float CurrentDataValueDetail = CurrentArray.DetailArray[DataIndex];

                    for (int FilterIndex = 0; FilterIndex < this.WaveletFilter.ArraySize; FilterIndex++)
                    {
                        // Coefficient k adds into indexes 2k - (f - 2) + FilterIndex, and
                        // contributions outside [0, aDataSize) are dropped rather than wrapped.
                        // For Haar with A = (a + b)/√2 and D = (a - b)/√2, index 0 gets (A + D)/√2
                        // = a and index 1 gets (A - D)/√2 = b.
                        int IndexInDataArray = -(this.WaveletFilter.ArraySize - 2) + tIndex + FilterIndex;
                        if (IndexInDataArray >= 0 && IndexInDataArray <= aDataSize - 1)
                        {
                            aCurrentDataArray[IndexInDataArray] += this.WaveletFilter.ApproxArray[FilterIndex] * CurrentDataValueApproximation;
                            aCurrentDataArray[IndexInDataArray] += this.WaveletFilter.DetailArray[FilterIndex] * CurrentDataValueDetail;
                        }
                    }
                    tIndex += 2;
                }
            }
        }

        /// <summary>
        /// Builds a new list holding each element's Clone() result, so the returned list is a
        /// separate object from WaveletArrayList.
        /// </summary>
        private List<WaveletArray> CloneArrayList(List<WaveletArray> aArrayList)
        {
            List<WaveletArray> aCloneArrayList = new List<WaveletArray>();

            for (int i = 0; i < aArrayList.Count; i++)
            {
                var newWaveletArray = aArrayList[i].Clone();
                aCloneArrayList.Add(newWaveletArray);
            }

            return aCloneArrayList;
        }

        /// <summary>
        /// Takes a snapshot of the current settings plus cloned level buffers sized by the last
        /// CalculateArrays. Call it after Init, since before Init the list is empty. A later change
        /// of settings does not resize buffers already handed out.
        /// </summary>
        public WaveletBufferInfo CreateBufferInfo()
        {
            var newWaveletList = new WaveletBufferInfo
            {
                             InvertWaveletFilter = invertWaveletFilter,
                             WaveletKind = waveletKind,
                             NumberOfDataValues = numberOfDataValues,
                             NumberOfIterations = numberOfIterations,
                             WaveletBoundaryPolicy = waveletBoundaryPolicy,
                             WaveletArrayList = CloneArrayList(WaveletArrayList)
                         };
            return newWaveletList;
        }

        /// <summary>
        /// Multiplies three equally configured buffers element by element, level by level, for both
        /// the approximation and the detail arrays.
        /// </summary>
        private void CalculateWeightInWaveletBufferInfo(WaveletBufferInfo WeightList, WaveletBufferInfo WaveletList, WaveletBufferInfo TargetList)
        { //TargetList = WeightList * WaveletList
            // All three buffers must report equal settings through SettingsAreEqualTo; otherwise
            // the call throws before writing anything.
            if (WeightList.SettingsAreEqualTo(WaveletList) == false || WeightList.SettingsAreEqualTo(TargetList) == false)
                throw new System.Exception("TWaveletTransformation::CalculateWeightInWaveletBufferInfo: Settings of Params not equal !");

            for (int i = 0; i < WeightList.WaveletArrayList.Count; i++)
            {
                WaveletArray CurrentWeightArray = WeightList.WaveletArrayList[i];
                WaveletArray CurrentWaveletArray = WaveletList.WaveletArrayList[i];
                WaveletArray TargetArray = TargetList.WaveletArrayList[i];
                // Level count and sizes come from WeightList alone, and the other two buffers are
                // indexed with the same counts.
                for (int j = 0; j < CurrentWeightArray.ArraySize; j++)
                {
                    TargetArray.ApproxArray[j] = CurrentWeightArray.ApproxArray[j] * CurrentWaveletArray.ApproxArray[j];
                    TargetArray.DetailArray[j] = CurrentWeightArray.DetailArray[j] * CurrentWaveletArray.DetailArray[j];
                }
            }
        }
    }
}
