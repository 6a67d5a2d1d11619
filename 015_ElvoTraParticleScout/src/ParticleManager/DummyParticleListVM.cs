/*
 * Fills the particle list view model with 20 generated particles so a preview has content, then
 * hands them to SetParticleList with the name comparer.
 */
namespace ElvoTra.ParticleScout.ParticleManager
{
    public class DummyParticleListVM : ParticleListVM
    {
        public DummyParticleListVM()
        {
            #region Generate Dummy Particle list for Preview

            var aParticles = DummyHelper.CreateParticleList(20, 100);

            #endregion Generate Dummy Particle list for Previe
            #region Set list and Selection
            
            SetParticleList(aParticles, new SortSettings(false, SortComparerProvider.Name));

            #endregion Set list and Selection
        }
    }
}
