/*
 * Data objects that hold stitching parameters: the pixel size of the stitched result, the size of
 * one image, and a transformation made of rotation, width, height and a left-top position. Each
 * class and field carries an ElvoTraSave attribute with its own fixed identifier string, which the
 * persistence layer uses to key the stored data.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.ImageAlgorithm
{
    [ElvoTraSave("3B7B8DE1-5FC7-4DD2-A2FE-B7E8EDA1A021")]
    class StitchingImageParameterDTO
    {
        /// <summary>
        /// Nested DTO fields are created inline, so a newly built object never has null nested
        /// parts.
        /// </summary>
        [ElvoTraSave("D79FBC39-8D68-48FF-9687-DC7DFDEE20A5")]
        public ImageSizePixelDTO StitchingImageSize = new ImageSizePixelDTO();

        [ElvoTraSave("DFA9D49F-181B-4CA1-82B2-FB64DC5B8AC2")]
        public ImageSizePixelDTO SingleImageSize = new ImageSizePixelDTO();

        [ElvoTraSave("B3DD8B90-0A33-4699-88D8-F11FA739935E")]
        public TransformationDTO Transformation = new TransformationDTO();
    }

    [ElvoTraSave("1E846944-65C8-4217-ADD5-48C572DBE24A")]
    class TransformationDTO
    {
        /// <summary>
        /// Units for rotation, width and height are not set here; they are plain doubles.
        /// </summary>
        [ElvoTraSave("30002688-5CF7-4FFB-970E-CFCDEC649584")]
        public double Rotation;

        [ElvoTraSave("EBC2B333-5D5B-48B4-B4C8-B9344228F9BF")]
        public double Width;

        [ElvoTraSave("B655A9D2-9B93-4C4E-BAD1-788EBF52D80A")]
        public double Height;

        [ElvoTraSave("BAA2188C-FA36-48D7-B15A-5EAAB3F73DA5")]
        public RealPositionDTO LeftTop = new RealPositionDTO();
    }

    [ElvoTraSave("338399CA-4192-42B7-821B-7832A4A6AD32")]
    class RealPositionDTO
    {
        [ElvoTraSave("C85DCE9F-4194-4483-87FD-87EF422F91A3")]
        public double X;

        [ElvoTraSave("45A22358-8952-4EC6-B5F9-72AF7526D3FB")]
        public double Y;

        [ElvoTraSave("D0F0EE31-F963-4450-82E8-38B67D203E8F")]
        public double Z;
    }

    [ElvoTraSave("F12F4675-1774-4002-BACA-5E68DC78365F")]
    class ImageSizePixelDTO    {
        [ElvoTraSave("DD1D5913-637F-475E-A18F-561BE021C973")]
        public int Width;

        [ElvoTraSave("F07C2848-8E1E-4C01-91D0-1D875EA6FFE6")]
        public int Height;
    }
}
