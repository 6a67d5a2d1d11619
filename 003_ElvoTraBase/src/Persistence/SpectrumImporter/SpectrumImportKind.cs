/*
 * Selects the input format a spectrum import reads.
 */
namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public enum SpectrumImportKind
    {
        ElvoTraASCII,
        Columns,
        Rows,
        JCAMP,
        SPC,
        RRUFF
    }
}
