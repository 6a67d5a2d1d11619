/*
 * Filters a particle list and redraws the mask of the kept particles. Particles on the image edge
 * can be dropped when ExcludeEdgeParticles is set, and the rest must pass the current quick-filter
 * formula. Loading a list, changing the edge option or editing the formula refilters. The count of
 * removed particles goes to the view model, and a mask redraw starts on a background worker. The
 * redrawn mask is published through OnMaskChanged, and GetMaskReferenceOrNull returns it only
 * while no redraw runs.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.FindParticles.ParticleFilter
{
    internal class ParticleFilterIntegrator
    {
        public readonly ParticleFilterVM VM = new ParticleFilterVM();
        private Mat? maskOrNull;
        private readonly FormulaEditorWithManager formulaEditorWithManager;
        private readonly MultipleTriggerExecuteLast asyncMaskCalculator;
        public ParticleFilterIntegrator(QuickFilterConfiguration aQuickFilterConfig, FindParticlesConfiguration aConfiguration)
        {
            // An empty quick-filter configuration is filled in place with default area and
            // elongation filters before the editor reads it.
            checkDefaultQuickFilters(aQuickFilterConfig);
            formulaEditorWithManager = new FormulaEditorWithManager(aQuickFilterConfig);
            this.VM.FormulaEditorWithManagerVM = formulaEditorWithManager.VM;
            initFilterExpressionComponents();
            // Set before the handler is attached, so loading the configuration does not refilter
            // or write the value back.
            VM.ExcludeEdgeParticles = aConfiguration.ExcludeEdgeParticles;
            VM.OnExcludeEdgeParticlesChanged += () =>
            {
                updateFilteredParticleList();
                aConfiguration.ExcludeEdgeParticles = VM.ExcludeEdgeParticles;
            };
            asyncMaskCalculator = new MultipleTriggerExecuteLast(calculateMask, false);
        }

        public event Action<ImageMask> OnMaskChanged;

        private static void checkDefaultQuickFilters(QuickFilterConfiguration aQuickFilterConfig)
        {
            if (!aQuickFilterConfig.Filters.Any())
            {
                aQuickFilterConfig.Filters = DefaultQuickFilterCreator.CreateAreaAndElongated().ToList();
            }
        }

        private void initFilterExpressionComponents()
        {
            var variables = ExpressionVariableIgnoreWrongNameCreator.Create(DefinedPropertyDescriptions.GetAllParticleDoubleProperties());
            formulaEditorWithManager.SetFilterVariables(variables);
            formulaEditorWithManager.FormulaEditor.OnFormulaChanged += () =>
            {
                updateFilteredParticleList();
            };
        }

        private void triggerCalculateMask()
        {
            asyncMaskCalculator.Trigger();
        }

        private List<ParticleWithProperties> particleList = new List<ParticleWithProperties>();
        /// <summary>
        /// The worker is stopped before the old Mat is disposed, because calculateMask draws into
        /// it. The new single-channel Mat is cleared at the start of each redraw.
        /// </summary>
        public void SetParticleList(List<ParticleWithProperties> aParticleList, Size aMaskSize)
        {
            particleList = aParticleList;
            ProgressHelper.ShowCatchOCE("Wait for calculation finished", _ => asyncMaskCalculator.Stop());
            maskOrNull?.Dispose();
            maskOrNull = new Mat(aMaskSize, MatType.CV_8UC1);
            VM.NumberOfParticles = particleList.Count();
            this.updateFilteredParticleList();
        }

        /// <summary>
        /// Returns null before any list is loaded and while a redraw is running, so callers never
        /// get a half-drawn mask.
        /// </summary>
        public ImageMask? GetMaskReferenceOrNull()
        {
            if (maskOrNull == null)
            {
                return null;
            }
            if (this.asyncMaskCalculator.IsRunning())
            {
                return null;
            }
            return new ImageMask(maskOrNull);
        }

        public List<Particle> GetFilteredParticleList()
        {
            return filteredParticleList.Select(x => x.Particle).ToList();
        }

        public void Clear()
        {
            ProgressHelper.ShowCatchOCE("Wait for calculation finished", _ => asyncMaskCalculator.Stop());
            this.particleList = new List<ParticleWithProperties>();
            this.filteredParticleList = new List<ParticleWithProperties>();
            this.VM.NumberOfFilteredParticles = 0;
            this.VM.NumberOfParticles = 0;
            maskOrNull?.Dispose();
            maskOrNull = null;
        }

        private List<ParticleWithProperties> filteredParticleList = new List<ParticleWithProperties>();
        /// <summary>
        /// NumberOfFilteredParticles holds the removed count. For example, 10 particles with 7 kept
        /// give 3.
        /// </summary>
        private void updateFilteredParticleList()
        {
            filteredParticleList = filter(particleList);
            VM.NumberOfFilteredParticles = particleList.Count() - filteredParticleList.Count();
            this.triggerCalculateMask();
        }

        private async Task calculateMask(CancellationToken ct)
        {
            if (maskOrNull == null)
            {
                return;
            }   
            await Task.Run(() =>
            {
                // Cleared first so contours from a previous filter result do not remain.
                maskOrNull.SetTo(new Scalar(0));
                ParticlesMaskCreator.DrawContourIntoMask(filteredParticleList.Select(x => x.ContourPoints), maskOrNull, ct);
                OnMaskChanged?.Invoke(new ImageMask(maskOrNull));
            });
        }

        /// <summary>
        /// Applies the edge test first, then the formula. Without a valid parsed formula, only the
        /// edge test applies.
        /// </summary>
        private List<ParticleWithProperties> filter(List<ParticleWithProperties> aList)
        {
            IEnumerable<ParticleWithProperties> filteredParticleList = aList.Where(x => !VM.ExcludeEdgeParticles || !x.IsOnEdge);
            ExpressionParserFilter? parserOrNull = formulaEditorWithManager.FormulaEditor.ExpressionParser.ParserAndError.ExpressionParserFilterOrNull;
            if (parserOrNull != null)
            {
                filteredParticleList = filteredParticleList.Where(x => parserOrNull.FilterSingle(x.Particle)).ToList();
            }

            return filteredParticleList.ToList();
        }
    }
}
