/*
 * Records group captioned matrices or named bitmaps with an ImageTransAndPortableCS value.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm
{
    public record ZeissCZIMatLoadInfo(MatAndCaption[] Mats, ImageTransAndPortableCS Trans);



    /// <summary>
    /// Unlike the load record, this one also carries the target FileName.
    /// </summary>
    public record ZeissCZIBitmapSaveInfo(
        IEnumerable<BitmapAndName> Bitmaps,
        ImageTransAndPortableCS Trans,
        string FileName);
}
