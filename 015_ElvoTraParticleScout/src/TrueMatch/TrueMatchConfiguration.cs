/*
 * Holds the persisted TrueMatch settings, meaning the multi-component result choices and whether
 * spectra without a result receive an "Unknown" material.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.TrueMatch
{
    [ ElvoTraSave( "F4CE2025-81EA-456F-9183-03C5FE21C37C", Version = 2 ) ]
    public class TrueMatchConfiguration
    {
        [ ElvoTraSave( "D6F59821-00C3-485D-AF97-12F2D593D0A6" ) ]
        public MultiComponentResultSettings MultiComponentResultSettings = new MultiComponentResultSettings();

        [ ElvoTraSave( "1650D2C5-85BF-49DD-AA26-1B6A45D0CC1E", FirstVersion = 2 ) ]
        public bool AssignUnknownIfNoResults;
    }
}
