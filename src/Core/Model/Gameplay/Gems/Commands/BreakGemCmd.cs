/*
 * Takes an active gem out of its slot, using the gem that Validate cached from GetActive for both
 * PreEdit and Undo. When low-level extraction is enabled and the gem's level is at or below the
 * configured limit, the gem goes back into the Gems list. Otherwise it is only dropped from the
 * active list.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
	public class BreakGemCmd : UserEditCmd<BreakGemCmd.Input, Void>
	{
		public class Input
		{
			[Json("i")] public long GemId;
		}

		private SceneObject _gemToBreak;

		public BreakGemCmd(long gemId)
		{
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			const string name = "BreakGem";
			Init(name, new Input { GemId = gemId });
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			_gemToBreak = user.Gem.GetActive(input.GemId);
			if (_gemToBreak == null)
				throw new ClientLogicException(ErrorCode.Gem_NoSuchActiveGem, "There is no such active gem");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			user.Gem.ActiveGems.Remove(_gemToBreak);
			if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled &&
			    _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel)
			{
				user.Gem.Gems.Add(_gemToBreak);
			}
			user.Gem.OnChanged.Enqueue();
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			user.Gem.ActiveGems.Add(_gemToBreak);
			// The same settings are read again, so the gem is taken out of Gems only in the case
			// where PreEdit added it.
			if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled &&
			    _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel)
			{
				user.Gem.Gems.Remove(_gemToBreak);
			}
			user.Gem.OnChanged.Enqueue();
			return false;
		}
	}
}
