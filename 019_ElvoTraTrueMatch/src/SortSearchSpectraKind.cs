/*
 * Lists four ways to order search spectra: no sort, by best HQI, by best material name, or by
 * both. Each value carries a display description and a save identifier.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("0ADC76E1-6F81-4F5E-888B-403EA5F5EEEE")]
    public enum SortSearchSpectraKind
    {
        [ElvoTraDescription("No Sort"), ElvoTraSave("8645CC67-CCB9-43D6-B72E-48B8414A0087")]
        NoSort,
        [ElvoTraDescription("Best HQI"), ElvoTraSave("21F57300-C5BB-4C97-B492-CE3563FCDA71")]
        SortByHQI,
        [ElvoTraDescription("Best Material Name"), ElvoTraSave("E02FC2B2-34C0-44C7-80F1-2AB59CF36E10")]
        SortByMaterial,
        [ElvoTraDescription("Best HQI & Material Name"), ElvoTraSave("CA87E636-A173-4910-9A76-37D3AE978E0D")]
        SortByHQIAndMaterial
    }
}
