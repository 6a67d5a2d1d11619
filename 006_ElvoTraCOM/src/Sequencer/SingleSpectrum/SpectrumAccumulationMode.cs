/*
 * Accumulation mode for single spectra. The enum and each member carry an ElvoTraSave identifier
 * for persistence, and an ElvoTraDescription display text: Normal, Optimize or Optimize Fast.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    [ElvoTraSave("ed473156-2dca-45a7-8df7-aafd3a97bb16")]
    public enum SpectrumAccumulationMode
    {
        [ElvoTraSave("a6ec54d4-010e-4e55-a5bf-4caeda5479e7")]
        [ElvoTraDescription("Normal")]
        AccumulateAllSpectra,
        [ElvoTraSave("b8b2cf6b-904d-4df9-8b13-27e651520600")]
        [ElvoTraDescription("Optimize")]
        OptimizeAccumulationAndDoNotStop,
        [ElvoTraSave("57488e18-f423-4528-8319-db35f6b7825e")]
        [ElvoTraDescription("Optimize Fast")]
        OptimizeAccumulationAndStop
    }
}
