/*
 * Activates a gem from the Gems list in a chosen slot. Validate looks the gem up, checks slot
 * capacity, slot and type conflicts and the gem lab's craft level limit, and caches the gem in a
 * field; PreEdit and Undo read that field, so Validate must run first. PreEdit replaces the gem's
 * info with one holding the chosen slot and calls Activate. Undo puts the saved info back and
 * calls Deactivate. Edit only raises the activation notification.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
	public class ActivateGemCmd : UserEditCmd<ActivateGemCmd.Input, Void>
	{
		public class Input
		{
			[Json("g")] public long GemId;
			[Json("s")] public int SlotId;
		}

		/// <summary>
		/// Set by Validate; PreEdit and Undo act on this same object.
		/// </summary>
		private SceneObject _gemToActivate;
		/// <summary>
		/// The gem's info from before PreEdit replaced it, kept so Undo can restore it.
		/// </summary>
		private GemObjInfo _gemObjInfo;

		public ActivateGemCmd(long gemId, int slotId)
		{
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			const string name = "ActivateGem";
			Init(name, new Input { GemId = gemId, SlotId = slotId});
		}

		/// <summary>
		/// A null gem list is reported as gem not found, so _gemToActivate is always set after
		/// this check.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			if (user.Gem.Gems != null)
			{
				_gemToActivate = user.Gem.Gems.Get(input.GemId);
				if (_gemToActivate == null)
					throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");
			}
			else
				throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

			if (user.Gem.ActiveGems != null)
			{
				// Three active gems is a hard cap even when ActiveGemsCount is larger, and a
				// bought count can lower it: ActiveGemsCount 2 with two active gems is rejected.
				// With a null ActiveGems list these checks are skipped.
				if (user.Gem.ActiveGems.Count >= 3 || user.Gem.ActiveGemsCount != null && user.Gem.ActiveGems.Count >= user.Gem.ActiveGemsCount.Value)
					throw new ClientLogicException(ErrorCode.Gem_NoFreeGemSlots, "There is no free slot for active gems");

				// No active gem may already use the target slot or share the gem's type.
				if (user.Gem.ActiveGems.Any(g => g.GemInfo.SlotId == input.SlotId) 
				    || user.Gem.ActiveGems.Any(g => g.TypeId == _gemToActivate.TypeId))
					throw new ClientLogicException(ErrorCode.Gem_CannotSetGemIntoSlot, "Can not set gem to given slot");
			}

			SceneObject gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);
			if (gemLab == null)
				throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab not found. Built it.");

			// A null limit accepts any gem level; with limit 4, a level 5 gem is rejected.
			int? levelLimit = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level).GemCraftLevelLimit;
			if (levelLimit != null && _gemToActivate.Level > levelLimit.Value)
				throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
					"Gem lab is not appropriate level for crafting such gem");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			_gemObjInfo = _gemToActivate.GemInfo;
			// A new info object is assigned instead of editing the old one, so the reference saved
			// in _gemObjInfo stays unchanged for Undo.
			_gemToActivate.GemInfo = new GemObjInfo {SlotId = input.SlotId};

			user.Gem.Activate(_gemToActivate);
		}

		protected override void Edit(UserEditGuard user, Input input, Void output)
		{
			user.Notifications.GemActivated();
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output)
		{
			// A full user refresh still raises the activation notification.
			Edit(user, input, output);
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			_gemToActivate.GemInfo = _gemObjInfo;
			user.Gem.Deactivate(_gemToActivate);
			return false;
		}
	}
}
