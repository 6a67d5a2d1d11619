/*
 * Checks that RTF output writes a character outside ASCII as an escape, never as the raw
 * character.
 */
using ElvoTra.Base.Persistence.WipFileWriter;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class ElvoTraTextObjectTests
    {
        [Fact]
        public void ToRtf_WritesCharactersOutsideASCIIAsUnicodeEscapes()
        {
            var rtf = new ElvoTraTextObject("Ölprobe").ToRtf();

            // Ö is code point 214, and the question mark after the escape is its fallback
            // character.
            Assert.Contains("\\u214?lprobe", rtf);
            Assert.DoesNotContain("Ö", rtf);
        }
    }
}
