/*
 * States returned by IMicroscopeStateControl.GetState; Other is the value for neither Raman nor
 * Video.
 */
namespace ElvoTra.COM.MCA.MicroscopeState
{
    public enum MicroscopeState
    {
        Raman,
        Video,
        Other
    }
}
