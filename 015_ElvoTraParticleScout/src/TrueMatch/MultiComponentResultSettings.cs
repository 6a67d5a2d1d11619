/*
 * Holds the persisted choices for mapping a multi-component search result to one material. These
 * are which component to take, the minimum weight percentage a component needs, and whether
 * percentages appear in a mixture caption. The parameterless constructor keeps the default minimum
 * of 3.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.TrueMatch
{
    [ ElvoTraSave( "F8FE69E5-6341-4A69-B8A5-3417CD0813D8", Version = 2 ) ]
    public class MultiComponentResultSettings
    {
        [ ElvoTraSave( "FB342E63-8E13-4B87-8B4A-303F1D1D0C8A" ) ]
        public double MinimumWeightPercentage = 3;

        [ ElvoTraSave( "76A47EE3-0CBF-4480-9491-C60841B1F939" ) ]
        public MultiComponentResultKind ResultKind;

        /// <summary>
        /// This field is tagged FirstVersion = 2, in line with the class's Version = 2.
        /// </summary>
        [ ElvoTraSave( "C5A3530F-293B-4B8A-BB43-D1F0C6CF7403", FirstVersion = 2 ) ]
        public bool ShowPercentages;

        public MultiComponentResultSettings()
        {
        }

        public MultiComponentResultSettings( MultiComponentResultKind aKind, double aMinimumWeightPercentage, bool aShowPercentages )
        {
            ResultKind = aKind;
            MinimumWeightPercentage = aMinimumWeightPercentage;
            ShowPercentages = aShowPercentages;
        }
    }
}
