/*
 * Keeps the IsFlagged state of a shared particle list and a cached list of the flagged ones. Every
 * mutating method sets IsFlagged on the Particle objects, rebuilds the cache from the full list
 * and then raises OnFlaggingChanged, so handlers already see the new FlaggedParticles.
 * SetParticleList should come first; until then the list is empty and most methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Handle changes to the flag
    /// </summary>
    public class FlagChanger
    {
        #region public

        public FlagChangerVM VM { get; } = new FlagChangerVM();

        /// <summary>
        /// Raised when the flagging of particles has changed
        /// </summary>
        public event Action OnFlaggingChanged;

        public FlagChanger()
        {
            // The per-particle command goes through ToggleFlagOfParticle, so toggling a selected
            // particle also changes every other selected one.
            VM.ToggleFlaggedCommand = new ActionCommand<ParticleVM>((ParticleVM aParticleVM) => { ToggleFlagOfParticle(aParticleVM.Particle); });
            VM.ToggleFlagOnSelectionCommand = new ActionCommand(() => { ToggleFlagOfSelected(); }, () => { return IsToggleFlagOfSelectedPossible(); });
        }

        public void SetParticleList(List<Particle> aParticles)
        {
            // The list reference is kept, not copied, so later changes the caller makes to the
            // list are seen here.
            particles = aParticles;
            updateFlaggedParticleList();
        }

        public List<Particle> FlaggedParticles
        {
            // Returns a new copy on each read, so callers can't change the cache.
            get { return flaggedParticles.ToList(); }
        }

        public void AddFlags(List<Particle> aParticles)
        {
            // Particles that are not in the list given to SetParticleList still get the flag, but
            // they never appear in FlaggedParticles.
            aParticles.ForEach(x => x.IsFlagged = true);
            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        public void RemoveFlags(List<Particle> aParticles)
        {
            aParticles.ForEach(x => x.IsFlagged = false);
            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        public void FlagOnly(List<Particle> aParticles)
        {
            particles.ForEach(x => x.IsFlagged = false);
            aParticles.ForEach(x => x.IsFlagged = true);
            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        /// <summary>
        /// Change the state of Particle.IsFlagged to the opposite
        /// </summary>
        public void ToggleFlagOfParticle(Particle particle)
        {
            particle.IsFlagged = !particle.IsFlagged;

            // All selected particles take the toggled particle's new state, rather than each being
            // toggled on its own.
            if (particle.IsSelected)
                particles.Where(x => x.IsSelected).ForEach(x => x.IsFlagged = particle.IsFlagged);

            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        /// <summary>
        /// Change the state of Particle.IsFlagged for a selection
        /// </summary>
        public void ToggleFlagOfSelected()
        {
            var selection = particles.Where(x => x.IsSelected);

            // True if any selected particle is unflagged. A mixed selection becomes fully flagged,
            // an all-flagged selection becomes unflagged, and an empty selection is left
            // unchanged.
            bool aNewFlagState = selection.Any(x => x.IsFlagged == false);

            selection.ForEach(x => x.IsFlagged = aNewFlagState);

            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        public bool IsToggleFlagOfSelectedPossible()
        {
            return particles.Any(x => x.IsSelected);
        }

        public void FlagAll()
        {
            particles.ForEach(x => x.IsFlagged = true);
            updateFlaggedParticleList();
            OnFlaggingChanged?.Invoke();
        }

        #endregion

        //##############################################################
        #region private

        /// <summary>
        /// List of all particles
        /// </summary>
        private List<Particle> particles = new List<Particle>();

        private List<Particle> flaggedParticles = new List<Particle>();

        private void updateFlaggedParticleList()
        {
            flaggedParticles = particles.Where(x => x.IsFlagged).ToList();
        }

        #endregion
    }

    /// <summary>
    /// Commands for binding; FlagChanger's constructor assigns both.
    /// </summary>
    public class FlagChangerVM
    {
        public ActionCommand<ParticleVM> ToggleFlaggedCommand { get; set; }
        public ActionCommand ToggleFlagOnSelectionCommand { get; set; }
    }
}
