/*
 * Forwards the sector context's MoveToSlotRequested events to NordsSectorView.InitMovingToTarget
 * while this component is enabled. If the sector has no context at Awake, it waits for ContextSet.
 * One flag ensures the ContextSet handler is removed once; the other keeps the move handler
 * attached at most once.
 */
using System;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Nords.Controls.MainScene.Sector;
using UnityEngine;
using Assets.Core.Views.Base.Common.Misc;
using JetBrains.Annotations;


namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class NordsSectorMoveSimpleClient : MonoBehaviour
	{
		public NordsSectorView SectorView;

		private bool _contextSet;
		private bool _subscribed;

		protected void Awake()
		{
			if (SectorView == null) throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");

			if (SectorView.Context == null)
			{
				SectorView.ContextSet += Subscribe;
			}
			else
			{
				Subscribe();
			}
		}

		protected void OnEnable()
		{
			Subscribe();
		}

		protected void OnDisable()
		{
			Unsubscribe();
		}

		private void Subscribe()
		{
			// Called from Awake, OnEnable and ContextSet; without a context it does nothing and a
			// later call retries.
			if (SectorView.Context == null) return;

			if (!_contextSet)
			{
				_contextSet = true;
				SectorView.ContextSet -= Subscribe;
			}

			if (!_subscribed)
			{
				_subscribed = true;
				SectorView.Context.MoveToSlotRequested += HandleMovingFromContext;
			}
		}

		private void Unsubscribe()
		{
			// Cleared even without a context, so the next Subscribe adds the handler again.
			_subscribed = false;
			if (SectorView.Context == null) return;
			SectorView.Context.MoveToSlotRequested -= HandleMovingFromContext;
		}

		private void HandleMovingFromContext(int slotId)
		{
			SectorView.InitMovingToTarget(slotId);
		}
	}
}
