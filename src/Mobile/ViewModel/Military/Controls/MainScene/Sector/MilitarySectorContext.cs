/*
 * Keeps one building context per static slot, keyed by slot id, and routes sector camera requests
 * to them. MoveToBuilding and MoveToSlot only record a pending slot and mark the context dirty.
 * Refresh then raises MoveToSlotRequested with that slot, and OnSectorMoveFinished clears it and
 * selects the building there. Starting a move or disabling the context deselects every building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector
{
	/// <summary>
	///     Военная версия контекста компьютера.
	/// </summary>
	public class MilitarySectorContext : SectorContext
	{
		/// <summary>
		/// Maps slot id to building context and is filled once in Initialize; the indexer returns
		/// null for an unknown slot id.
		/// </summary>
		readonly Dictionary<int, SectorBuildingContext> _contexts = new Dictionary<int, SectorBuildingContext>();

		public event Action<int> MoveToSlotRequested;

		/// <summary>
		/// Pending camera target slot; -1 means none, and Refresh ignores any value of zero or
		/// less.
		/// </summary>
		int _moveToSlotId = -1;

		public SectorBuildingContext this[int slotId]
		{
			get
			{
				SectorBuildingContext context;
				return _contexts.TryGetValue(slotId, out context) ? context : null;
			}
		}

		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);

			// Each context is enabled right after it is created, before any EnableChildren call.
			foreach (var slot in StaticData.Current.SlotData.Slots)
			{
				var newContext = new MilitarySectorBuildingContext();
				newContext.Set(slot);
				_contexts[slot.Id] = newContext;
				newContext.Enable();
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Character.OnCharacterChanged);
		}

		protected override void OnDisabled()
		{
			HideAllSelectors();
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);

			// The pending id is not cleared here, so every refresh raises the event again until
			// OnSectorMoveFinished resets it.
			if (_moveToSlotId <= 0)
				return;

			// Copied to a local so a handler removed between the check and the call cannot cause a
			// null invocation.
			var moveToSlotId = MoveToSlotRequested;
			if (moveToSlotId != null)
				moveToSlotId(_moveToSlotId);
		}

		protected override void EnableChildren()
		{
			foreach (var sbc in _contexts.Values)
				sbc.Enable();
		}

		protected override void DisableChildren()
		{
			foreach (var sbc in _contexts.Values)
				sbc.Disable();
		}

		protected override SectorBuildingContext GetTargetBuildingBySceneObject(long soId)
		{
			// The null checks skip empty slots; SingleOrDefault throws if two slots hold the same
			// building id.
			return _contexts.Values.SingleOrDefault(sbc => sbc.Context != null && sbc.Context.Value != null && sbc.Context.Value.Building.Value != null && sbc.Context.Value.Building.Value.BuildingId == soId);
		}

		protected override SectorBuildingContext GetTargetBuildingBySlot(int slotId)
		{
			return this[slotId];
		}

		protected override IEnumerable<SectorBuildingContext> GetBuildings()
		{
			return _contexts.Values;
		}
		public void OnShowDevelopmentPopup()
		{
			AppViewModel.Popups.Open(Core.ViewModel.PopupType.DevelopmentPopup);
		}

		public override void MoveToBuilding(long soId)
		{
			var targetBuilding = GetTargetBuildingBySceneObject(soId);
			if (targetBuilding != null)
			{
				// Stores the slot of the matched building, not the scene object id; an unknown
				// building leaves the pending target unchanged.
				_moveToSlotId = targetBuilding.Context.Value.Slot.Value.SlotId;
				MarkAsDirty();
			}
		}

		public override void MoveToSlot(int slotId)
		{
			// Unknown slot ids are ignored and leave any earlier pending target in place.
			if (_contexts.ContainsKey(slotId))
			{
				_moveToSlotId = slotId;
				MarkAsDirty();
			}
		}

		public override void OnSectorMoveFinished()
		{
			// Reset before the lookup, so the target is consumed even when no context matches it.
			var slotId = _moveToSlotId;
			_moveToSlotId = -1;

			SectorBuildingContext target;
			if (!_contexts.TryGetValue(slotId, out target))
				return;

			if (target.Context.Value != null)
			{
				target.Context.Value.ToggleSelection(true);
			}
		}

		public void OnSectorMoveFinished(int slotId)
		{
			// Clears any pending target whatever slotId is passed, then selects the given slot.
			_moveToSlotId = -1;

			SectorBuildingContext target;
			if (!_contexts.TryGetValue(slotId, out target))
				return;

			if (target.Context.Value != null)
			{
				target.Context.Value.ToggleSelection(true);
			}
		}

		public override void OnSectorMoveStarted()
		{
			HideAllSelectors();
		}

		public override void HideAllSelectors()
		{
			// Slots without a building context are skipped.
			foreach (var sbc in GetBuildings())
			{
				var context = sbc.Context.Value;
				if (context != null)
				{
					context.ToggleSelection(false);
				}
			}
		}
	}
}
