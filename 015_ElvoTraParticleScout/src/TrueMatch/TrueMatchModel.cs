/*
 * Feeds particle spectra into IntegratedTrueMatch and writes the search outcome back onto them.
 * Initialize collects every SpectrumAndMaterial that has a spectrum into currentSpectra, in order,
 * and sends those spectra as search spectra, so index i in currentSpectra is index i in the search
 * list. AttachResultsToSpectra first asks about overwriting, then about multi-component choices,
 * then about spectra without results. Every cancel throws OperationCanceledException, which
 * becomes a false return. After that it assigns materials by index. Selection changes in the
 * search view are mapped back to the owning particle for the detail view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;
using JetBrains.Annotations;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.TrueMatch
{
    internal class TrueMatchModel
    {
        [NotNull]
        private readonly IntegratedTrueMatch integratedTrueMatch;

        [ItemNotNull]
        private readonly TrueMatchConfiguration configuration;

        [NotNull]
        public TrueMatchVM VM { get; } = new TrueMatchVM();

        /// <summary>
        /// Initialize stores the caller's list itself, not a copy, so the Clear in CleanUp empties
        /// that caller's list too.
        /// </summary>
        [ItemNotNull]
        private List<Particle> particleList = new List<Particle>();

        /// <summary>
        /// Parallel to the search spectrum list sent to IntegratedTrueMatch; results are matched to
        /// entries by position.
        /// </summary>
        [ItemNotNull]
        private List<SpectrumAndMaterial> currentSpectra = new List<SpectrumAndMaterial>();

        public TrueMatchModel([NotNull] TrueMatchInfrastructure aTrueMatchInfrastructure, [NotNull] TrueMatchConfiguration aConfiguration)
        {
            integratedTrueMatch = new IntegratedTrueMatch( aTrueMatchInfrastructure );
            configuration = aConfiguration;
            VM.DatabaseCombinedVM = integratedTrueMatch.DatabaseCombinedVM;

            integratedTrueMatch.SearchSpectra.OnSelectedSearchSpectrumChanged += trueMatchSelectedSpectrumChanged;
        }

        public void Initialize([ItemNotNull] List<Particle> aParticleList)
        {
            particleList = aParticleList;

            exportSpectraToTrueMatch();
        }

        public void CleanUp()
        {
            particleList.Clear();
            currentSpectra.Clear();
            
            // Passing null empties the search spectra without raising OnSearchSpectraChanged.
            integratedTrueMatch.SetSearchSpectra( null );
        }

        private void exportSpectraToTrueMatch()
        {
            currentSpectra = getAllSpectraWithMaterial();
            // The spectra are already filtered for null in getAllSpectraWithMaterial, so NotNull
            // removes nothing and the index alignment with currentSpectra holds.
            List<ArbitrarySpacedRamanSpectrumDB> searchSpectrum = currentSpectra.Select( x => x.Spectrum ).NotNull().ToList();

            integratedTrueMatch.SetSearchSpectra( searchSpectrum );
        }

        [ItemNotNull]
        private List<SpectrumAndMaterial> getAllSpectraWithMaterial()
        {
            return particleList.Select( x => x.ParticleSpectrumList.Where( y => y.Spectrum != null ) ).SelectMany( x => x ).ToList();
        }

        /// <summary>
        /// Results can only be attached when there are particles and a search has produced a last
        /// result.
        /// </summary>
        public bool CanAttachResultsToSpectra()
        {
            return particleList.Any() && ( integratedTrueMatch.SearchSpectra?.LastResult != null );
        }

        /// <summary>
        /// Returns false when the user cancels at any prompt; nothing is assigned in that case. The
        /// plain Exception from getMultiComponentSettingsOrNull is not caught here and propagates.
        /// </summary>
        public bool AttachResultsToSpectra()
        {
            Logger.LogWithCall( currentSpectra.Count + " Spectra" );

            try
            {
                throwIfOverwriteNotOk();
                MultiComponentResultSettings multiComponentCettings = getMultiComponentSettingsOrNull();

                Material[] materials = getMaterialsForResults( multiComponentCettings );
                materials = assignUnknownMaterialIfUserWants( materials );
                assignMaterialsToCurrentSpectra( materials );
            }
            catch ( OperationCanceledException )
            {
                return false;
            }
            return true;
        }

        private void throwIfOverwriteNotOk()
        {
            // The user is asked only when at least one current spectrum already has a material.
            if ( currentSpectra.Any( x => x.Material != null ) && DialogHelper.ShowOKCancel( "Overwrite existing material?", "ElvoTra Question", ElvoTraDialogIcon.Question ).IsNoOrCancel() )
            {
                throw new OperationCanceledException();
            }
        }

        [CanBeNull]
        private MultiComponentResultSettings getMultiComponentSettingsOrNull()
        {
            if ( integratedTrueMatch.SearchSpectra.LastResult == null )
            {
                throw new Exception( "integratedTrueMatch.SearchSpectra.LastResult is null" );
            }

            // Single-component searches skip the dialog and use null settings, which makes
            // IntegratedTrueMatch use each result as it is.
            int numComponents = SearchKindHelper.GetNumComponents( integratedTrueMatch.SearchSpectra.LastResult.SearchInfo.SearchKind );
            MultiComponentResultSettings multiComponentSettings = null;
            if ( numComponents > 1 )
            {
                multiComponentSettings = getMultiComponentSettingsFromUserOrNull( numComponents );
                if ( multiComponentSettings == null )
                {
                    throw new OperationCanceledException();
                }
            }

            return multiComponentSettings;
        }

        [CanBeNull]
        private MultiComponentResultSettings getMultiComponentSettingsFromUserOrNull( int aNumComponents )
        {
            MultiComponentResultSettings ret = null;
            ChooseResultVM chooseResultVM = new ChooseResultVM( aNumComponents );
            MultiComponentResultKind resultKind = configuration.MultiComponentResultSettings.ResultKind;
            // A stored Component3 choice is not valid for a two-component search, so it is lowered
            // to Component2 before the dialog opens.
            if ( ( aNumComponents == 2 ) && ( resultKind == MultiComponentResultKind.Component3 ) )
            {
                resultKind = MultiComponentResultKind.Component2;
            }

            chooseResultVM.SelectedResult.Value = resultKind;

            chooseResultVM.MinimumWeightPercentage.Value = configuration.MultiComponentResultSettings.MinimumWeightPercentage;
            chooseResultVM.ShowPercentagesInMix.Value = configuration.MultiComponentResultSettings.ShowPercentages;
            // On OK, the dialog values are written back into the configuration so the next dialog
            // starts from them. On cancel, the configuration stays unchanged and null is returned.
            if ( DialogHelper.ShowDialog( new ChooseResultView { DataContext = chooseResultVM }, "Please make your Selection", ElvoTraDialogResults.OKCancel ).IsYesOrOK() )
            {
                configuration.MultiComponentResultSettings.ResultKind = chooseResultVM.SelectedResult.Value;
                configuration.MultiComponentResultSettings.MinimumWeightPercentage = chooseResultVM.MinimumWeightPercentage.Value;
                configuration.MultiComponentResultSettings.ShowPercentages = chooseResultVM.ShowPercentagesInMix.Value;
                ret = chooseResultVM.Result;
            }

            return ret;
        }

        [ItemNotNull]
        private Material[] getMaterialsForResults( [CanBeNull] MultiComponentResultSettings aMultiComponentCettings )
        {
            // Entries stay null where IntegratedTrueMatch found no usable result.
            Material[] ret = new Material[currentSpectra.Count];
            for ( int i = 0 ; i < currentSpectra.Count ; ++i )
            {
                ret[ i ] = integratedTrueMatch.GetResultBySearchSpectrumIndex( i, aMultiComponentCettings );
            }

            return ret;
        }

        [ItemNotNull]
        private Material[] assignUnknownMaterialIfUserWants( Material[] aMaterials )
        {
            // The user is asked only if some spectrum has no result. A cancel aborts, "Unknown"
            // replaces each null with a material that has no database result, and "No Material"
            // keeps the nulls.
            if ( aMaterials.Any( x => x == null ) )
            {
                bool? answer = getAssignUnknownIfNoResultFromUser();
                if ( answer == null )
                {
                    throw new OperationCanceledException();
                }

                if ( answer == true )
                {
                    aMaterials = aMaterials.Select( x => x ?? new Material( "Unknown", null ) ).ToArray();
                }
            }

            return aMaterials;
        }

        private bool? getAssignUnknownIfNoResultFromUser()
        {
            ElvoTraDialogResult noMaterial = new ElvoTraDialogResult( "No Material" );
            ElvoTraDialogResult assignUnknown = new ElvoTraDialogResult( "Assign \"Unknown\"" );
            // Three buttons: no material, assign "Unknown", and Cancel.
            ElvoTraDialogResults extendedYesNo = new ElvoTraDialogResults( noMaterial, assignUnknown, ElvoTraDialogResult.Cancel );

            ElvoTraDialogResult ret = DialogHelper.ShowMessageBox( "There are spectra without results.\n\nPlease select if no material or \"Unknown\"\nshould be assigned to those spectra", "Question", extendedYesNo, ElvoTraDialogIcon.Question );
            // Any answer that IsNoOrCancel reports maps to null, which aborts the whole attach;
            // otherwise the answer is true only for the assign-Unknown button.
            if ( ret.IsNoOrCancel() )
            {
                return null;
            }

            return ret == assignUnknown;
        }

        private void assignMaterialsToCurrentSpectra( [ItemNotNull] Material[] aMaterials )
        {
            // Each current spectrum is overwritten by index, including with null, so a spectrum
            // without a result loses any material it had before.
            for ( int i = 0 ; i < currentSpectra.Count ; ++i )
            {
                currentSpectra[ i ].Material = aMaterials[ i ];
            }
        }

        /// <summary>
        /// The detail view shows the particle's first spectrum, not necessarily the selected one.
        /// It is cleared when nothing is selected or the ID belongs to no particle.
        /// </summary>
        private void trueMatchSelectedSpectrumChanged()
        {
            Guid? id = integratedTrueMatch.GetSelectedSpectrumIDOrNull();
            Particle particle = null;
            if ( id != null )
            {
                particle = getParticleBySpectrumID( id.Value );
            }

            if ( particle != null )
            {
                VM.SelectedParticleVM.UpdateVM( particle, particle.FirstSpectrumAndMaterial?.Spectrum, null );
            }
            else
            {
                VM.SelectedParticleVM.ClearVM();
            }
        }

        [CanBeNull]
        private Particle getParticleBySpectrumID( Guid aSpectrumID )
        {
            // Takes the first particle that owns any spectrum with this ID; spectra without a
            // Spectrum never match.
            return particleList.Where( x => x.ParticleSpectrumList.Any( y => ( y.Spectrum?.Identifier.SpectrumID == aSpectrumID ) ) ).FirstOrNull();
        }
    }
}
