/*
 * Kinds of video project manager objects: a single image, stacking, stitching, and stitching
 * combined with stacking, with HQ variants of the last two.
 */
namespace ElvoTra.COM.Miscellaneous
{
    public enum ProjectManagerObjectType
    {
        VideoImage,
        VideoStacking,
        VideoStitching,
        VideoStitchingHQ,
        VideoStitchingAndStacking,
        VideoStitchingAndStackingHQ
    }
}
