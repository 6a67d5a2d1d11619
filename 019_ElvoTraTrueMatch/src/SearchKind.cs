using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The SearchKind describes which algorithm will be used for the search. Always search with an algorithm that corresponds with 
    /// the current search kind (in this specific object)
    /// </summary>
    public enum SearchKind
    {
        /// <summary>
        /// The description text is shown to users, and \n marks a line break inside it.
        /// </summary>
        [ElvoTraDescription("Simple-Search", "The simple search just compares one search spectrum with each database spectrum.")]
        Simple,
        [ElvoTraDescription("2-Component-Search", "The 2-component search mixes two database spectra to fit one search spectrum.\nMeaning of \"%\": Percentage of normalized signal")]
        Components_2,
        [ElvoTraDescription("3-Component-Search", "The 3-component search mixes three database spectra to fit one search spectrum.\nMeaning of \"%\": Percentage of normalized signal")]
        Components_3,
        [ElvoTraDescription("Demix-Search", "The demix search combines/demixes all search spectra to fit one database spectrum.")]
        Demix,
        [ElvoTraDescription("Self-Search", "The self search compares all the search spectra with each other.")]
        Self
    }
}
