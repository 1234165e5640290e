/*
 * Adapts WizardStepSectorMoveClient to NordsSectorView. It supplies the sector's drag camera and
 * context and uses the view's OnMovingFinished event as the drag hook. The click object is the
 * first child of a child named Clicker, and the target goes to NordsWizardPopup with the camera's
 * orthographic size as scale.
 */
using System;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.Nords.Controls.MainScene.Sector;
using UnityEngine;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class NordsWizardStepSectorMoveClient : WizardStepSectorMoveClient
	{
		public NordsSectorView SectorView;

		protected override IDraggableCamera SectorDragCamera { get { return SectorView.DragCamera; } }
		protected override SectorContext Context { get { return SectorView.Context; } }

		protected void Awake()
		{
			if (SectorView == null) throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
		}

		protected override void SubscribeDrag()
		{
			// A camera move started by InitMovingToTarget ends by raising OnMovingFinished, which
			// reaches HandleExternalMoving.
			SectorView.OnMovingFinished += HandleExternalMoving;
		}

		protected override void UnsubscribeDrag()
		{
			SectorView.OnMovingFinished -= HandleExternalMoving;
		}

		protected override GameObject GetClickerObj()
		{
			var clicker = GetChildByName(TargetObject.transform, "Clicker");
			// Returns null when the target has no child named Clicker, otherwise that Clicker's
			// first child.
			if(clicker == null) return null;

			var building = clicker.transform.GetChild(0);
			return building ? building.gameObject : null;
		}

		protected override void SetTarget()
		{
			// The orthographic size becomes the popup's scale, which divides the position for
			// targets without a UIWidget.
			NordsWizardPopup.SetTarget(TargetObject, GetPosition(), SectorDragCamera.GetCamera().orthographicSize);
		}
	}
}
