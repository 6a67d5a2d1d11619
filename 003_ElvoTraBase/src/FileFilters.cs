namespace ElvoTra.Base
{
    /// <summary>
    /// Filter strings of the open and save file dialogs.
    /// </summary>
    public static class FileFilters
    {
        public const string CZI_SuffixWithPointOnly = ".czi";

        public const string TXT = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
        public const string CSV = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
        public const string ZIP = "ZIP Files (*.zip)|*.zip";
        public const string CZI = "Zeiss CZI Files (*" + CZI_SuffixWithPointOnly + ")|*" + CZI_SuffixWithPointOnly;
        public const string H5OIWT = "ElvoTra HDF5 Files (*.h5oiwt)|*.h5oiwt";
        public const string Images_DotNetSupported = "Image Files (*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.gif)|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.gif|All Files (*.*)|*.*";
    }
}
