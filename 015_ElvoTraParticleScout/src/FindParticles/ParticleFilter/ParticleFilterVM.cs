/*
 * Bindable state of the particle filter panel: the quick-filter editor, the edge-exclusion switch,
 * particle counts and a user-defined material name.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula;

namespace ElvoTra.ParticleScout.FindParticles.ParticleFilter
{
    public class ParticleFilterVM : VMBase
    {
        public event Action? OnExcludeEdgeParticlesChanged;
        public FormulaEditorWithManagerVM FormulaEditorWithManagerVM { get; set; }

        private bool quickFilterUserDialogOpen;
        public bool QuickFilterUserDialogOpen
        {
            get => quickFilterUserDialogOpen;
            set
            {
                if (quickFilterUserDialogOpen != value)
                {
                    quickFilterUserDialogOpen = value;
                    this.PropChanged(nameof(QuickFilterUserDialogOpen));
                }
            }
        }

        private bool excludeEdgeParticles = true;
        /// <summary>
        /// Defaults to true. OnExcludeEdgeParticlesChanged fires only on a real change, and the
        /// integrator refilters and stores the value in the configuration then.
        /// </summary>
        public bool ExcludeEdgeParticles
        {
            get => excludeEdgeParticles;
            set
            {
                if(excludeEdgeParticles != value)
                {
                    excludeEdgeParticles = value;
                    this.PropChanged(nameof(ExcludeEdgeParticles));
                    OnExcludeEdgeParticlesChanged?.Invoke();
                }
            }
        }

        private int numberOfFilteredParticles;
        /// <summary>
        /// Count of particles removed by the filter. Both count setters also notify
        /// NumberOfParticlesUsed, because it is derived from them.
        /// </summary>
        public int NumberOfFilteredParticles
        {
            get => numberOfFilteredParticles;
            set
            {
                if(numberOfFilteredParticles != value)
                {
                    numberOfFilteredParticles = value;
                    this.PropChanged(nameof(NumberOfFilteredParticles));
                    this.Changed(nameof(NumberOfParticlesUsed));
                }
            }
        }

        private int numberOfParticles;
        public int NumberOfParticles
        {
            get => numberOfParticles;
            set
            {
                if(numberOfParticles != value)
                {
                    numberOfParticles = value;
                    this.PropChanged(nameof(NumberOfParticles));
                    this.Changed(nameof(NumberOfParticlesUsed));
                }
            }
        }

        /// <summary>
        /// Total minus removed. For example, 10 particles with 3 removed give 7.
        /// </summary>
        public int NumberOfParticlesUsed
        {
            get => NumberOfParticles - NumberOfFilteredParticles;
        }

        public StringParameter UserDefinedMaterial { get; } = new StringParameter("User Defined Material");
    }
}
