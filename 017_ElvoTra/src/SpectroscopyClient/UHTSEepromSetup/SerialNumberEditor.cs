using System;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Edits a spectrograph serial number either as a plain number below 10000 or as a
    /// four-character ElvoTra serial number (WSN), which stands for the larger numbers.
    /// </summary>
    public class SerialNumberEditor
    {
        public SerialNumberEditorVM VM { get; } = new SerialNumberEditorVM(isValidWSN);

        public void SetSerialNumber(int aSerialNumber)
        {
            VM.IsWSN = aSerialNumber >= 10000;
            if (VM.IsWSN)
                VM.WSN.Value = ElvoTraSerialNumber.Create(aSerialNumber).SerialNumber;
            else
                VM.OldSerialNumber.Value = aSerialNumber;
        }

        /// <summary>
        /// Null when the WSN field holds no valid serial number.
        /// </summary>
        public int? GetSerialNumber()
        {
            if (!VM.IsWSN)
                return VM.OldSerialNumber.Value;
            if (!isValidWSN(VM.WSN.Value))
                return null;
            return ElvoTraSerialNumber.ConvertWSNToInt(VM.WSN.Value);
        }

        private static bool isValidWSN(string aWSN)
        {
            if (aWSN == null)
                return false;
            try
            {
                ElvoTraSerialNumber.ThrowIfNotValid(aWSN);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
