/*
 * Connects ParticleManager to ParticleManagerViewer over one shared view model. Whenever the
 * manager reports that filtered or flagged particles changed, the viewer is redrawn with the
 * project image, those particles and the exclusion mask. A click in the viewer selects only that
 * particle, and stage moves are forwarded only after SetMoveTo.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.Measurement;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class ParticleManagerIntegrator
	{
		private readonly ParticleManager particleManager;
		private readonly ParticleManagerViewer particleManagerViewer;
		private readonly IProjectDataAndLogic projectData;
		private IMoveToPosition moveToPositionOrNull;

		public ParticleManagerIntegrator(bool isDemoMode, IProjectDataAndLogic aProjectData, QuickFilterConfiguration aQuickFilterConfig)
		{
			this.projectData = aProjectData;

			this.particleManager = new ParticleManager(isDemoMode, aProjectData, aQuickFilterConfig);
			this.particleManagerViewer = new ParticleManagerViewer();

			this.VM = this.particleManager.VM;
			this.VM.ParticleManagerViewerVM = this.particleManagerViewer.VM;

			// The viewer is redrawn every time the manager reports a change to the visible or
			// flagged set.
			this.particleManager.OnFilteredOrFlaggedParticlesChanged += () => this.updateData();
			this.particleManagerViewer.OnParticleClicked += p => this.particleManager.SelectOnly(p);
			// Move requests are dropped until SetMoveTo supplies a positioner.
			this.particleManagerViewer.OnMoveToRealPosition += p => this.moveToPositionOrNull?.MoveToPosition(p);

			// Draws the current project state once, since the manager may have loaded particles
			// before this handler was attached.
			this.updateData();
		}

		public ParticleManagerVM VM { get; }

		public void SetMoveTo(MoveToPosition aMoveToPosition)
		{
			this.particleManagerViewer.VM.SamplePositionerAvailable = true;
			this.moveToPositionOrNull = aMoveToPosition;
		}

		/// <summary>
		/// The viewer is cleared and redrawn before the particle list scrolls to the top.
		/// </summary>
		public void NewProject()
		{
			ProgressHelper.Show("Clear ParticleManager Viewer", () => this.particleManagerViewer.Clear());
			this.updateData();
			this.particleManager.NewProject();
		}

		public void NewMainImage()
		{
			ProgressHelper.Show("Clear ParticleManager Viewer", () => this.particleManagerViewer.Clear());
			this.updateData();
		}

		/// <summary>
		/// The cross hair moves only when exactly one particle is selected and it has a visual
		/// center point; otherwise it stays where it was.
		/// </summary>
		private void updateData()
		{
			this.particleManagerViewer.UpdateData(this.projectData.ImageWithCoordinatesOrNull, this.particleManager.GetFilteredOrFlaggedParticles(),
												  this.projectData.ExclusionMaskOrNull);

			var singleSelectedCenterPoint = this.particleManager.SelectionChanger.SingleSelectedOrNull?.VisualCenterPoint;
			if (singleSelectedCenterPoint != null)
			{
				this.particleManagerViewer.SetCrossHairReal(singleSelectedCenterPoint);
			}
		}

		public List<Particle> GetSortedAndFlaggedParticleList()
		{
			return this.particleManager.GetSortedAndFlaggedParticleList();
		}

		public void FlagAll()
		{
			this.particleManager.FlagChanger.FlagAll();
		}

		public SelectionChanger GetSelectionChanger()
		{
			return this.particleManager.SelectionChanger;
		}

		public RgbImageWithCoordinates GetImageOrNull()
		{
			return this.projectData.ImageWithCoordinatesOrNull;
		}

		public void NavigateAway()
		{
			this.particleManager.NavigateAway();
		}
	}
}
