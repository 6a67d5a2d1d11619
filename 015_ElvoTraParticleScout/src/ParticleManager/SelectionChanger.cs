/*
 * Keeps the selection state of a particle list by writing IsSelected on the particles themselves
 * and caching which of them are selected. Every selection goes through SelectOnly. It clears all
 * flags, sets the new ones, records a single selected particle when exactly one is chosen, and
 * raises OnSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class SelectionChanger
    {
        public event Action OnSelectionChanged;

        public SelectionChangerVM VM { get; } = new SelectionChangerVM();

        private List<Particle> particles = new List<Particle>();
        public Particle SingleSelectedOrNull { get; private set; } = null;

        private List<Particle> selectedParticles = new List<Particle>();

        public List<Particle> SelectedParticles => selectedParticles.ToList();

        public SelectionChanger()
        {
            // The above and below commands can run only while exactly one particle is selected,
            // because they start from SingleSelectedOrNull.
            VM.SelectAllAboveCommand = new ActionCommand(() => SelectAllAboveSelected(SingleSelectedOrNull), () => SingleSelectedOrNull != null);
            VM.SelectAllBelowCommand = new ActionCommand(() => SelectAllBelowSelected(SingleSelectedOrNull), () => SingleSelectedOrNull != null);
            VM.SelectAllCommand = new ActionCommand(() => SelectAll());
        }

        /// <summary>
        /// Replacing the list keeps the particles' own IsSelected flags and raises no event; the
        /// single selection is dropped if that particle is no longer in the list.
        /// </summary>
        public void SetParticleList(List<Particle> aParticles)
        {
            particles = aParticles;
            if (SingleSelectedOrNull != null && !particles.Contains(SingleSelectedOrNull))
                SingleSelectedOrNull = null;

            updateSelectedParticleList();
        }

        public void SelectAllAboveSelected(Particle aParticle)
        {
            var aIndexOfselected = particles.IndexOf(aParticle);
            if (aIndexOfselected == -1) return;
            // Above means earlier in the list, inclusive: with five particles and index 2
            // selected, indices 0 to 2 are selected, while Below selects 2 to 4. A particle not in
            // the list changes nothing.
            SelectOnly(particles.Where((x, i) => i <= aIndexOfselected).ToList());
        }

        public void SelectAllBelowSelected(Particle aParticle)
        {
            var aIndexOfselected = particles.IndexOf(aParticle);
            if (aIndexOfselected == -1) return;
            SelectOnly(particles.Where((x, i) => i >= aIndexOfselected).ToList());
        }

        public void SelectAll()
        {
            SelectOnly(particles);
        }

        public void SelectNone()
        {
            SelectOnly(new List<Particle>());
        }

        public void SelectFirst()
        {
            var firstOrNull = particles.FirstOrNull();
            if (firstOrNull != null)
                SelectOnly(firstOrNull);

        }


        public void SelectOnly(Particle aParticleToSelectOnly)
        {
            SelectOnly(new List<Particle> { aParticleToSelectOnly });
        }

        public void SelectOnly(List<Particle> aParticlesToSelectOnly)
        {
            particles.ForEach(x => x.IsSelected = false);
            aParticlesToSelectOnly.ForEach(x => x.IsSelected = true);
            if (aParticlesToSelectOnly.Count == 1) SingleSelectedOrNull = aParticlesToSelectOnly[0];
            else SingleSelectedOrNull = null;

            updateSelectedParticleList();
            OnSelectionChanged?.Invoke();
        }

        private void updateSelectedParticleList()
        {
            // Built from the managed list only, so particles passed to SelectOnly but absent from
            // that list get IsSelected set yet are not listed as selected.
            selectedParticles = particles.Where(x => x.IsSelected).ToList();
        }
    }
}
