// Stand-in for AvalonEdit's text segments: a start offset and a length in the document.
namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }
        public int Offset => StartOffset;
        public int EndOffset => StartOffset + Length;
    }
}
