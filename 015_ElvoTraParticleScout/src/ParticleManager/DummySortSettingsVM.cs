/*
 * Fills the sort settings view model with two comparers, both named Test1 and keyed on
 * HasMaterial, so it holds a fixed list without particle data.
 */
using System.Collections.Generic;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class DummySortSettingsVM : SortSettingsVM
    {
        public DummySortSettingsVM()
        {
            var comparers = new List<SortComparer>()
            {
                new SortComparer("Test1",p=>p.HasMaterial),
                new SortComparer("Test1",p=>p.HasMaterial)
            };
            UpdateSortComparers(comparers);
        }
    }
}
