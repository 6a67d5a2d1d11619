/*
 * Checks that CSVLoader.LoadCSV throws ElvoTraParseException when a row's Value cell is text or
 * empty instead of a number.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class CSVLoaderTests
    {
        [Theory]
        [InlineData("Name;Value\na;abc")]
        [InlineData("Name;Value\na;")]
        public void ACellThatIsNoNumberIsAParseError(string aCsv)
        {
            Assert.Throws<ElvoTraParseException>(() => CSVLoader.LoadCSV<CsvRow>(aCsv));
        }
    }
}
