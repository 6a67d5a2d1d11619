using ElvoTra.Base;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Objects taken over from the main list for one purpose of the HDF5 export; null while none
    /// are set. SetCommand takes the current selection.
    /// </summary>
    class ObjectSelectionVM : VMBase
    {
        public ObjectSelectionVM(string aCaption)
        {
            Caption = aCaption;
        }

        public string Caption { get; }

        private ObjectVM[] objects;
        public ObjectVM[] Objects
        {
            get { return objects; }
            set
            {
                if (objects != value)
                {
                    objects = value;
                    PropChanged();
                }
            }
        }

        public ActionCommand SetCommand { get; set; }
    }
}
