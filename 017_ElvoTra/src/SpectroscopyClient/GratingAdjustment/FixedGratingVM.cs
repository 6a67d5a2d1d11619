/*
 * Holds the emission lines offered for a fixed grating and which one is selected, raising
 * notifications through VMBase.PropChanged when either changes. Setting SelectedEmissionLine acts
 * only when the new value differs by !=, and then raises PropChanged first and
 * OnSelectedEmissionLineChanged second. Each FixedGratingEmissionLineVM pairs an
 * EmissionLineInfoFixed with a caption fixed at construction.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class FixedGratingVM : VMBase
    {
        private FixedGratingEmissionLineVM selectedEmissionLine;

        public event Action OnSelectedEmissionLineChanged;

        public FixedGratingEmissionLineVM SelectedEmissionLine
        {
            get => selectedEmissionLine;
            set
            {
                if (selectedEmissionLine != value)
                {
                    selectedEmissionLine = value;
                    PropChanged(nameof(SelectedEmissionLine));
                    OnSelectedEmissionLineChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null, so enumeration and binding work before any
        /// lines are assigned.
        /// </summary>
        private IEnumerable<FixedGratingEmissionLineVM> emissionLines = new FixedGratingEmissionLineVM[0];

        public IEnumerable<FixedGratingEmissionLineVM> EmissionLines
        {
            get => emissionLines;
            set
            {
                if (emissionLines != value)
                {
                    emissionLines = value;
                    PropChanged(nameof(EmissionLines));
                }
            }
        }
    }

    public class FixedGratingEmissionLineVM : VMBase
    {
        public readonly EmissionLineInfoFixed EmissionLineInfo;

        public FixedGratingEmissionLineVM(EmissionLineInfoFixed aInfo, string aCaption)
        {
            Caption = aCaption;
            EmissionLineInfo = aInfo;
        }

        public string Caption { get; }
    }
}
