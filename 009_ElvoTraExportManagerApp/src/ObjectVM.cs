/*
 * Wraps one project object for the main list, derives the kind shown for it from its runtime type,
 * and keeps its selection state with change notification.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// One object of the WIP project in the main window's list; the list's selection sets
    /// IsSelected.
    /// </summary>
    class ObjectVM : VMBase
    {
        public ObjectVM(ObjectBase aObject)
        {
            Object = aObject;
        }

        public ObjectBase Object { get; }

        /// <summary>
        /// Images are split by IsTopography and graphs by whether their image size is single. Any
        /// other object is shown as an Image.
        /// </summary>
        public ObjectKind Kind => Object switch
        {
            TDBitmap => ObjectKind.Bitmap,
            TDImage i => i.IsTopography ? ObjectKind.TopoImage : ObjectKind.Image,
            TDGraph g => g.ImageSize.IsSingle ? ObjectKind.Graph : ObjectKind.GraphSeries,
            _ => ObjectKind.Image,
        };

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    PropChanged();
                }
            }
        }
    }
}
