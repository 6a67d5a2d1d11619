using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Keeps one FilterFlagChanger per quick filter of the QuickFilterManager. The set is rebuilt
    /// whenever the quick filter list changes or new particles and variables arrive. Any changer's
    /// "use as formula" request is forwarded through OnUseFormula. FilterFlagChangerListVM exposes
    /// the changers' view models for binding.
    /// </summary>
    class FilterFlagChangerList
    {
        public FilterFlagChangerListVM VM { get; } = new FilterFlagChangerListVM();
        public event Action<FormulaBaseConfig> OnUseFormula;

        private readonly FlagChanger flagChanger;
        private readonly QuickFilterManager editor;
        private List<FilterFlagChanger> flagChangers = new List<FilterFlagChanger>();
        private IEnumerable<ExpressionParserVariable> filterVariables = new ExpressionParserVariable[0];
        private List<Particle> particles;

        public FilterFlagChangerList(QuickFilterManager aEditor, FlagChanger aFlagChanger)
        {
            editor = aEditor;
            editor.OnQuickFilterListChanged += () => { createNewFlagChangers(); };
            flagChanger = aFlagChanger;
            createNewFlagChangers();
        }


        /// <summary>
        /// Rebuilds all changers, so particle list and variables are always applied together and
        /// existing changers are not updated in place.
        /// </summary>
        public void SetParticleListAndFilterVariables(List<Particle> aParticles, IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            particles = aParticles;
            filterVariables = aFilterVariables;
            createNewFlagChangers();
        }

        private void createNewFlagChangers()
        {
            // Unsubscribing first keeps discarded changers from still forwarding OnUseAsFormula
            // after they are replaced.
            flagChangers?.ForEach(x => x.OnUseAsFormula -= flagChanger_OnUseAsFormula);
            flagChangers = editor.QuickFilters.Select(x => new FilterFlagChanger(flagChanger, x.FilterName, x.FormulaConfig, filterVariables)).ToList();
            // Particles may still be null here before SetParticleListAndFilterVariables runs,
            // which leaves the flag commands disabled.
            flagChangers.ForEach(x => { x.OnUseAsFormula += flagChanger_OnUseAsFormula; x.SetParticleList(particles);});
            VM.FlagChangers = flagChangers.Select(x => x.VM).ToList();
        }

        private void flagChanger_OnUseAsFormula(FormulaBaseConfig aExpressionAndConfig)
        {
            OnUseFormula?.Invoke(aExpressionAndConfig);
        }
    }

    public class FilterFlagChangerListVM : VMBase
    {
        private List<FilterFlagChangerVM> flagChangers = new List<FilterFlagChangerVM>();

        /// <summary>
        /// The setter compares references, so assigning a freshly built list always notifies, even
        /// with identical contents.
        /// </summary>
        public List<FilterFlagChangerVM> FlagChangers
        {
            get { return flagChangers; }
            set {
                if (flagChangers != value)
                {
                    flagChangers = value;
                    PropChanged(nameof(FlagChangers));
                }
            }
        }
    }

}
