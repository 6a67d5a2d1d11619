namespace ElvoTra.Base.Licensing
{
    public static class RequestedsoftwareKindExtensions
    {
        /// <summary>
        /// Every kind other than ElvoTraProject is shown as the Plus product.
        /// </summary>
        public static string ToProductName( this RequestedSoftwareKind aKind )
        {
            if ( aKind == RequestedSoftwareKind.ElvoTraProject )
            {
                return "ElvoTra Project";
            }

            return "ElvoTra Project Plus";
        }
    }
}
