/*
 * Editor state for a serial number: a numeric parameter created with bounds 0 and 9999, a WSN text
 * parameter whose new values must pass the caller's predicate, and an IsWSN flag that raises
 * PropChanged only when it changes.
 */
using System;

namespace ElvoTra.Base
{
    public class SerialNumberEditorVM : VMBase
    {
        private bool isWSN;

        public SerialNumberEditorVM(Func<string, bool> aIsNewSNAllowed)
        {
            OldSerialNumber = new IntParameter("SerialNumber", 0, 9999, 0);
            WSN = new StringParameter("WSN", (string)null);
            WSN.OnIsNewValueAllowed += aIsNewSNAllowed;
        }

        public IntParameter OldSerialNumber { get; }
        public StringParameter WSN { get; }

        public bool IsWSN { get => isWSN; set { if (isWSN != value) { isWSN = value; PropChanged(); } } }
    }
}
