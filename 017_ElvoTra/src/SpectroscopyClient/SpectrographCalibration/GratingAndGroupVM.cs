/*
 * Holds one grating row of the calibration view. The row carries the grating and its display name,
 * a selectable calibration group, the identifier used to match saved default settings, and the
 * last calibration date, result and report. The name and report setters raise a change
 * notification only when the value differs.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class GratingAndGroupVM : VMBase
    {
        public ListParameter<CalibrationGroup> CalibrationGroup { get; } = new ListParameter<CalibrationGroup>("Calibration Group");

        public readonly CalibrationIdentifierConfig IdentifierConfig;

        public GratingAndGroupVM(Grating aGrating, IEnumerable<CalibrationGroup> aCalibrationGroups, CalibrationGroup aPreSelectedGroupOrNull, CalibrationIdentifierConfig aIdentifierConfig)
        {
            // Groups are listed by GroupName, which is also the key DefaultSettingsLoaderSaver
            // stores and matches on. The possible values are set first, and then a preselected
            // group, if any, is assigned.
            CalibrationGroup.SetPossibleValues(aCalibrationGroups, aGroup => aGroup.GroupName);
            if (aPreSelectedGroupOrNull != null)
            {
                CalibrationGroup.Value = aPreSelectedGroupOrNull;
            }

            Grating = aGrating;
            IdentifierConfig = aIdentifierConfig;
            GratingName = aGrating.DisplayName;
        }

        public Grating Grating { get; private set; }

        /// <summary>
        /// Only the grating and its name change here; IdentifierConfig stays as given to the
        /// constructor, so saved settings keep matching this row.
        /// </summary>
        public void UpdateGrating(Grating aGrating)
        {
            Grating = aGrating;
            GratingName = aGrating.DisplayName;
        }

        /// <summary>
        /// A plain field: assigning it raises no change notification.
        /// </summary>
        public ElvoTra.SpectrographMath.SpectrographCalibration_Result LastCalibrationResult;

        private string gratingName = "";
        public string GratingName
        {
            get => gratingName;
            set
            {
                if (gratingName != value)
                {
                    gratingName = value;
                    PropChanged(nameof(GratingName));
                }
            }
        }

        public string IsCalibratedString { get; private set; }

        /// <summary>
        /// A null date clears the text. With a date it reads, for example, "Calibrated (" followed
        /// by the date in current-culture format and ")".
        /// </summary>
        public void SetCalibrationDate(DateTime? aDateTime)
        {
            if (aDateTime.HasValue)
            {
                IsCalibratedString = "Calibrated (" + aDateTime.Value.ToString() + ")";
            }
            else
            {
                IsCalibratedString = null;
            }
            Changed(nameof(IsCalibratedString));
        }

        private SmallGratingReportVM smallGratingReportVM = null;
        public SmallGratingReportVM SmallGratingReportVM
        {
            get => smallGratingReportVM;
            set
            {
                if (smallGratingReportVM != value)
                {
                    smallGratingReportVM = value;
                    PropChanged(nameof(SmallGratingReportVM));
                }
            }
        }

        /// <summary>
        /// Returns the grating name so lists that show the object as text display that name.
        /// </summary>
        public override string ToString()
        {
            return GratingName;
        }
    }
}
