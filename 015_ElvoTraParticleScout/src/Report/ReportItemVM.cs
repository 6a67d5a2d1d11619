/*
 * Wraps one report element's view model together with its caption and an export flag. Setting
 * ExportMode raises change notification and passes the new value on to the wrapped view model when
 * it implements IExportable.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    public class ReportItemVM : VMBase
    {
        private bool exportMode;

        public string Caption { get; set; }

        public object ItemVM { get; set; }

        public bool ExportMode
        {
            get { return exportMode; }
            set
            {
                if (exportMode == value)
                    return;

                exportMode = value;
                PropChanged(nameof(ExportMode));
                if(ItemVM is IExportable exportable)
                    exportable.ExportMode = ExportMode;
            }
        }
    }
}
