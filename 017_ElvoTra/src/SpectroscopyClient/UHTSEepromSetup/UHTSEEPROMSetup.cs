using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Edits the device's stored defaults and per-grating data through VM; the constructor wires
    /// the commands and performs an initial read, so VM is populated only after that read
    /// completes.
    /// </summary>
    class Editor
    {
        public EditorVM VM { get; } = new EditorVM();

        private readonly IUHTSSetup uhtsSetup;
        private readonly ISpectrographCalibration uhtsCalibration;

        private readonly SerialNumberEditor serialNumberEditor = new SerialNumberEditor();

        public Editor(IUHTSSetup aUHTSSetup, ISpectrographCalibration aCalibrationProxy)
        {
            this.uhtsSetup = aUHTSSetup;
            this.uhtsCalibration = aCalibrationProxy;

            VM.ReadAllCommand = new ActionCommand(() => readAllAskUser());
            VM.WriteAllCommand = new ActionCommand(() => writeAll());
            VM.WriteSelectedGratingCommand = new ActionCommand(() => writeSelectedGratingWithProgress(VM.SelectedGrating), () => VM.SelectedGrating != null);
            VM.WriteDefaultsCommand = new ActionCommand(() => writeDefaultsWithProgress());

            VM.StoreEEPROMContentsToFile = new ActionCommand(eepromContentsToFile);
            VM.LoadEEPROMContentsFromFile = new ActionCommand(fillEEPROMFromFile);

            // Initial read runs without asking the user, unlike the Read All command, which
            // confirms first.
            readAll();
        }

        private void readAllAskUser()
        {
            if (DialogHelper.ShowOKCancel("Read all?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            readAll();
        }

        private void readAll()
        {
            ProgressHelper.Show("Reading EEPROM", async () =>
            {
                UHTSDefaults defaults = await uhtsSetup.GetUHTSDefaults();

                // Only grating slots 0 to 5 are read, although GratingIndex accepts 0 to 9; a
                // grating written to a higher index will not show up after the next read.
                UHTSGratingEEPROMData[] gratings = await uhtsSetup.GetGratingEEPROMDatas(new List<int> { 0, 1, 2, 3, 4, 5 });

                SpectrographTypeDescription typeDescription = await uhtsSetup.GetSpectrographDescription();
                // The HarmonicDrive capability controls both whether the rotation-encoder fields
                // are shown and whether they are written back in vmToDefaults.
                bool isHarmonicDrive = typeDescription.Capabilities.Contains(SpectrographCapabilities.HarmonicDrive);

                // The serial number editor keeps its own state; its VM is shared into the defaults
                // VM so edits there are picked up by GetSerialNumber on write.
                serialNumberEditor.SetSerialNumber(defaults.SerialNumber);
                VM.Defaults = defaultsToVM(defaults, serialNumberEditor.VM, defaults.RotationEncoderInfo_OrNULL);
                VM.Gratings = gratings.Select(x => eepromDataToVM(x, isHarmonicDrive)).ToList();
                // FirstOrNull leaves SelectedGrating null when no gratings come back, which
                // disables the write-selected command through its can-execute check.
                VM.SelectedGrating = VM.Gratings.FirstOrNull();
                VM.Defaults.ShowRotationEncoderParams = isHarmonicDrive;
            });
        }

        private void writeAll()
        {
            // The duplicate-index check runs before the confirmation dialog, so the user is never
            // asked to confirm a write that would be refused.
            if (!checkSameIndexShowWarning())
                return;

            if (DialogHelper.ShowOKCancel("Write defaults and all gratings?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            // Defaults are written first; if the serial number is missing, no grating is written
            // either.
            bool writeDefaultsSucceeded = writeDefaultsWithProgress();

            if (writeDefaultsSucceeded == false)
                return;

            List<UHTSGratingEEPROMData> gratings = VM.Gratings.Select(x => vmToEEPROMData(x)).ToList();
            writeGratingListWithProgress(gratings);
        }

        private bool writeDefaultsWithProgress()
        {
            // A null serial number means the editor holds no valid value; nothing is written in
            // that case.
            var serial = serialNumberEditor.GetSerialNumber();
            if (serial == null)
            {
                DialogHelper.ShowWarning("Can't write to EEPROM. Serial Number not set.");
                return false;
            }


            var defaults = vmToDefaults(VM.Defaults, serial.Value);

            ProgressHelper.Show("Writing EEPROM Defaults", async () =>
            {
                // Passed as false to WriteUHTSDefaults for this write.
                const bool confirmUsingUHTSDefaults = false;
                await uhtsSetup.WriteUHTSDefaults(defaults, confirmUsingUHTSDefaults);
            });

            return true;
        }

        private static EditorDefaultsVM defaultsToVM(UHTSDefaults aDefaults, SerialNumberEditorVM aSerialNumberEditorVM, HarmonicDriveEncoderInfo rotationEncoderData)
        {
            EditorDefaultsVM res = new EditorDefaultsVM();

            res.HardwareID.ValueSilent = aDefaults.HardwareID;
            res.SerialNumber = aSerialNumberEditorVM;
            res.FocalLength.ValueSilent = aDefaults.FocalLength;
            // The stored gamma is in radians and the editor shows degrees, e.g. 0.5236 rad is
            // shown as about 30°.
            res.GammaDegrees.ValueSilent = (float)AngleConverter.RadToDegree(aDefaults.GammaRad);
            res.Delta.ValueSilent = aDefaults.DeltaRad;
            res.StartupWavelength.ValueSilent = aDefaults.StartupWavelength;

            // Encoder fields keep their defaults when the device reports no encoder info.
            if (rotationEncoderData != null)
            {
                res.RotationEncoderBitLength.ValueSilent = (int)rotationEncoderData.EncoderBits;
                res.RotationEncoderResolution.ValueSilent = (int)rotationEncoderData.EncoderResolution_nm;
            }

            return res;
        }

        private static UHTSDefaults vmToDefaults(EditorDefaultsVM aDefaultsVM, int aSerialNumber)
        {
            HarmonicDriveEncoderInfo encoderInfo = getEncoderInfosFromVM(aDefaultsVM);

            float gammaRad = (float)AngleConverter.DegreeToRad(aDefaultsVM.GammaDegrees.Value);
            return new UHTSDefaults(aDefaultsVM.HardwareID.Value, aSerialNumber, aDefaultsVM.FocalLength.Value, gammaRad, aDefaultsVM.Delta.Value, aDefaultsVM.StartupWavelength.Value, encoderInfo);
        }

        private static HarmonicDriveEncoderInfo getEncoderInfosFromVM(EditorDefaultsVM aDefaultsVM)
        {
            // When the encoder fields are hidden, the defaults are written with no encoder info,
            // whatever values the hidden fields hold.
            if (!aDefaultsVM.ShowRotationEncoderParams)
                return null;

            // Negative values in the integer fields would wrap when cast to uint.
            return new HarmonicDriveEncoderInfo((uint)aDefaultsVM.RotationEncoderBitLength.Value, (uint)aDefaultsVM.RotationEncoderResolution.Value);
        }

        /// <summary>
        /// Returns false and warns when two or more gratings share a GratingIndex value; both write
        /// paths refuse to write in that case.
        /// </summary>
        private bool checkSameIndexShowWarning()
        {
            // Grouping uses the current edited index, not the slot the grating was read from.
            var grouped = VM.Gratings.GroupBy(x => x.GratingIndex.Value).ToList();

            if (grouped.Any(x => x.Count() > 1))
            {
                //gratings with same index deliberately allowed but it should not happen
                DialogHelper.ShowWarning("Multiple gratings use the same grating index.");
                return false;
            }

            return true;
        }

        private void writeSelectedGratingWithProgress(EditorGratingVM aVM)
        {
            if (!checkSameIndexShowWarning())
                return;

            if (DialogHelper.ShowOKCancel("Write selected grating?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            // Only this grating is written; the duplicate check still covers the whole list,
            // because the edited index decides which slot gets written.
            UHTSGratingEEPROMData resVM = vmToEEPROMData(aVM);
            List<UHTSGratingEEPROMData> grating = new List<UHTSGratingEEPROMData>() { resVM };
            writeGratingListWithProgress(grating);
        }

        private void writeGratingListWithProgress(List<UHTSGratingEEPROMData> aGratingList)
        {
            ProgressHelper.Show("Writing Grating(s) to EEPROM", async () =>
            {
                await uhtsSetup.WriteGratingsList(aGratingList);
            });
        }

        private static EditorGratingVM eepromDataToVM(UHTSGratingEEPROMData aGrating, bool showRotationCorrectionParameter)
        {
            // The index read from the device becomes the initial editable GratingIndex.
            EditorGratingVM res = new EditorGratingVM(aGrating.GratingIndex0Based);
            res.UseGrating.ValueSilent = aGrating.UseGrating;
            res.GroovesPerMM.ValueSilent = (float)aGrating.GroovesPerMM;
            res.BlazeWavelength.ValueSilent = aGrating.BlazeWavelength;
            res.Offset_AngleRad.ValueSilent = aGrating.Offset_AngleRad;
            res.GammaDegrees.ValueSilent = (float)AngleConverter.RadToDegree(aGrating.GammaRad);
            res.SineAmplitude_1stOrder.ValueSilent = aGrating.SineAmplitude_1stOrder;
            res.SinePhase_1stOrder.ValueSilent = aGrating.SinePhase_1stOrder;
            res.Delta.ValueSilent = aGrating.Delta;
            res.FocalLength.ValueSilent = aGrating.FocalLength;
            // Only a display flag; HDRotationCorrection is loaded and written back whether or not
            // it is shown.
            res.ShowRotationCorrectionParameter = showRotationCorrectionParameter;
            res.HDRotationCorrection.ValueSilent = aGrating.HarmonicDriveCorrectionFactor;

            return res;
        }

        private static UHTSGratingEEPROMData vmToEEPROMData(EditorGratingVM aVM)
        {
            // Gamma goes degrees to radians, is passed through AdjustValueFromGamma, and is
            // narrowed to float with SafeDoubleToFloat, so the value stored may differ from a
            // plain conversion of the edited degrees.
            var gamma = MathBasics.SafeDoubleToFloat(UHTSGratingEEPROMData.AdjustValueFromGamma(AngleConverter.DegreeToRad(aVM.GammaDegrees.Value)));
            return new UHTSGratingEEPROMData(aVM.GratingIndex.Value, aVM.UseGrating.Value, aVM.GroovesPerMM.Value, aVM.BlazeWavelength.Value,
                 aVM.Offset_AngleRad.Value, gamma,
                 aVM.SineAmplitude_1stOrder.Value, aVM.SinePhase_1stOrder.Value,
                 aVM.Delta.Value, aVM.FocalLength.Value,
                 aVM.HDRotationCorrection.Value);
        }

        private void eepromContentsToFile()
        {
            // The full memory contents are read from the hardware first, then the file is chosen;
            // cancelling the file dialog yields a null stream for StoreEEPROMContentsToStream.
            var eepromContents = ProgressHelper.Show("Reading EEPROM contents from UHTS Hardware", () => UHTSEEPROMContentsToStream.ReadEEPROMContentsFromUHTS(uhtsSetup));

            UHTSEEPROMContentsToStream.StoreEEPROMContentsToStream(eepromContents, AskForFileForEEPROMContent,
                () => DialogHelper.ShowInformation("Successfully wrote EEPROM contents to file"),
                aError => DialogHelper.ShowWarning("Could not write EEPROM contents to file", "ElvoTra Warning", aError));
        }

        private void fillEEPROMFromFile()
        {
            // A null result covers both a cancelled dialog and a file that could not be opened or
            // read.
            var eepromContents = UHTSEEPROMContentsToStream.ReadEEPROMContentsFromStream(AskForEEPROMContentFile);
            if (eepromContents == null)
            {
                DialogHelper.ShowInformation("Could not load EEPROM contents from file");
                return;
            }

            ProgressHelper.Show("Writing EEPROM contents to UHTS Hardware", async () =>
            {
                await UHTSEEPROMContentsToStream.WriteEEPROMContentsToUHTS(eepromContents, uhtsSetup, uhtsCalibration);
            });
            // This message is shown after the progress helper returns, independent of how the
            // write went.
            DialogHelper.ShowInformation("Successfully updated UHTS EEPROM contents from file");
        }

        private static System.IO.Stream AskForFileForEEPROMContent()
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Choose a File for the EEPROM content", "JSON EEPROM Files|*.txt", desktopDir, "uhts eeprom contents.txt");
            if (fileName == null)
                return null;

            try
            {
                // The extension is forced to .txt whatever the user typed; an existing file is
                // overwritten because of FileMode.Create.
                fileName = System.IO.Path.ChangeExtension(fileName, ".txt");
                return new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (Exception e)
            {
                return ShowWarningOnExpectedFileExceptionOrThrow(e);
            }
        }

        /// <summary>
        /// Only expected file and path exceptions become a warning with a null stream; anything
        /// else is rethrown.
        /// </summary>
        private static System.IO.Stream ShowWarningOnExpectedFileExceptionOrThrow(Exception e)
        {
            bool handled = new[] { e is ArgumentNullException, e is ArgumentException, e is NotSupportedException, e is System.IO.FileNotFoundException, e is System.IO.IOException, e is System.Security.SecurityException, e is UnauthorizedAccessException }.Any(x => x);
            if (handled)
            {
                DialogHelper.ShowWarning("Could not store EEPROM contents to file.", "ElvoTra Warning", e.ToString());
                return null;
            }

            // Rethrowing with "throw e" resets the stack trace to this method.
            throw e;
        }

        private static System.IO.Stream AskForEEPROMContentFile()
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Choose a EEPROM content File", "JSON EEPROM Files|*.txt", desktopDir);
            if (fileName == null)
                return null;

            try
            {
                return new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }
            catch (Exception e)
            {
                return ReturnNullOnExpectedFileExceptionOrThrow(e);
            }
        }

        /// <summary>
        /// Same filter as the save path, but it returns null without a warning; the caller then
        /// shows its own "could not load" message.
        /// </summary>
        private static System.IO.Stream ReturnNullOnExpectedFileExceptionOrThrow(Exception e)
        {
            bool handled = new[] { e is ArgumentNullException, e is ArgumentException, e is NotSupportedException, e is System.IO.FileNotFoundException, e is System.IO.IOException, e is System.Security.SecurityException, e is UnauthorizedAccessException }.Any(x => x);
            if (handled)
                return null;

            throw e;
        }
    }

    public class EditorVM : VMBase
    {
        private IEnumerable<EditorGratingVM> gratings = new List<EditorGratingVM>();
        public IEnumerable<EditorGratingVM> Gratings
        {
            get { return gratings; }
            // Reference comparison, so assigning a new list always raises the change notification.
            set { if (gratings != value) { gratings = value; PropChanged("Gratings"); } }
        }

        private EditorGratingVM selectedGrating = null;
        public EditorGratingVM SelectedGrating
        {
            get { return selectedGrating; }
            set { if (selectedGrating != value) { selectedGrating = value; PropChanged("SelectedGrating"); } }
        }

        public ActionCommand WriteAllCommand { get; set; }
        public ActionCommand ReadAllCommand { get; set; }

        public ActionCommand WriteSelectedGratingCommand { get; set; }

        public ActionCommand WriteDefaultsCommand { get; set; }

        private EditorDefaultsVM defaults = new EditorDefaultsVM();
        public EditorDefaultsVM Defaults
        {
            get { return defaults; }
            set { if (defaults != value) { defaults = value; PropChanged("Defaults"); } }
        }

        public ActionCommand StoreEEPROMContentsToFile { get; set; }
        public ActionCommand LoadEEPROMContentsFromFile { get; set; }
    }

    /// <summary>
    /// Design-time data with two sample gratings.
    /// </summary>
    class DummyEditorVM : EditorVM
    {
        public DummyEditorVM()
        {
            Gratings = new List<EditorGratingVM>()
            {
                new EditorGratingVM(0),
                new EditorGratingVM(1)
            };

            Gratings.First().GroovesPerMM.ValueSilent = 1200;
            Gratings.First().BlazeWavelength.ValueSilent = 500f;

            SelectedGrating = Gratings.First();
            Defaults = new EditorDefaultsVM();
        }
    }

    public class EditorDefaultsVM : VMBase
    {
        public EnumParameter<UHTSHardwareIdForEEPROM> HardwareID { get; } = new EnumParameter<UHTSHardwareIdForEEPROM>("Hardware ID");
        public SerialNumberEditorVM SerialNumber { get; set; }
        public FloatParameter FocalLength { get; } = new FloatParameter("Focal Length [mm]");
        public FloatParameter GammaDegrees { get; } = new FloatParameter("Gamma [°]");
        public FloatParameter Delta { get; } = new FloatParameter("Delta");
        public FloatParameter StartupWavelength { get; } = new FloatParameter("Startup Wavelength [nm]");

        private bool showRotationEncoderParams;
        public bool ShowRotationEncoderParams
        {
            get { return showRotationEncoderParams; }
            set { if (showRotationEncoderParams != value) { showRotationEncoderParams = value; PropChanged(nameof(ShowRotationEncoderParams)); } }
        }

        public IntParameter RotationEncoderBitLength { get; } = new IntParameter("Encoder Bit Length");
        public IntParameter RotationEncoderResolution { get; } = new IntParameter("Encoder Resolution [nm]");
    }

    public class EditorGratingVM : VMBase
    {
        /// <summary>
        /// Index is editable within 0 to 9 and starts at 0.
        /// </summary>
        public IntParameter GratingIndex { get; } = new IntParameter("Grating Index (0 Based)", 0, 9, 0);
        public BoolParameter UseGrating { get; } = new BoolParameter("Use Grating");
        public FloatParameter GroovesPerMM { get; } = new FloatParameter("Grooves [g/mm]");
        public FloatParameter BlazeWavelength { get; } = new FloatParameter("Blaze Wavelength [nm]");
        public FloatParameter Offset_AngleRad { get; } = new FloatParameter("Offset Angle [rad]");
        public FloatParameter GammaDegrees { get; } = new FloatParameter("Gamma [°]");
        public FloatParameter Delta { get; } = new FloatParameter("Delta");
        public FloatParameter SineAmplitude_1stOrder { get; } = new FloatParameter("Sine Corr. Amp 1st [rad]");
        public FloatParameter SinePhase_1stOrder { get; } = new FloatParameter("Sine Corr. Phase 1st [rad]");
        public FloatParameter FocalLength { get; } = new FloatParameter("Focal Length [mm]");
        public FloatParameter HDRotationCorrection { get; } = new FloatParameter("Rotation Correction Factor");

        public EditorGratingVM(int aGratingIndex0Based)
        {
            GratingIndex.ValueSilent = aGratingIndex0Based;

            // Caption follows grooves, blaze and use flag, including silent loads; GratingIndex
            // changes do not refresh it.
            GroovesPerMM.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            BlazeWavelength.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            UseGrating.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            // Preset offsets are stored in radians, e.g. 120° becomes about 2.0944 rad.
            Offset0Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(0); });

            Offset120Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(120); });

            Offset180Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(180); });

            Offset240Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(240); });

            updateCaption();
        }

        private void updateCaption()
        {
            string notUsed = "";
            if (UseGrating.Value == false)
                notUsed = "NOT USED - ";

            // Example: index 1, unused, 1200 g/mm, blaze 500 gives "1 - NOT USED - 1200 g/mm, BLZ
            // = 500.00".
            Caption = GratingIndex.Value.ToString() + " - " + notUsed + GroovesPerMM.Value.ToString() + " g/mm, BLZ = " + BlazeWavelength.Value.ToStringInvariant("F2");
        }

        private string caption = "";
        public string Caption
        {
            get { return caption; }
            set { if (caption != value) { caption = value; PropChanged(nameof(Caption)); } }
        }

        public bool ShowRotationCorrectionParameter { get; set; }

        public ActionCommand Offset0Command { get; }

        public ActionCommand Offset120Command { get; }

        public ActionCommand Offset180Command { get; }

        public ActionCommand Offset240Command { get; }
    }
}
