/*
 * Summarizes the alliance tactics effects for one alliance. It counts buffs and debuffs, formats
 * them for display, decides whether the bonus button shows, and picks an expiry time for the
 * user's own alliance only. Set fixes IsOwnAlliance before handing off to the base class, and
 * FillData reads that flag, so the flag must be current before data is filled. Refresh repeats Set
 * with the stored alliance id.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	public class EffectsSimpleContext : EffectsItemBaseContext
	{
		public readonly IntProperty BuffCount = new IntProperty();
		public readonly IntProperty DebuffCount = new IntProperty();
		public readonly StringProperty BuffString = new StringProperty();
		public readonly StringProperty DebuffString = new StringProperty();
		public readonly BoolProperty IsOwnAlliance = new BoolProperty();
		public readonly BoolProperty ShowButton = new BoolProperty();
		public readonly IntProperty AvailableBuffCount = new IntProperty();
		public readonly IntProperty AvailableDebuffCount = new IntProperty();

		public override void Set(UserReadGuard user, long? allianceId)
		{
			// Computed before base.Set so anything that call triggers sees the value for this
			// alliance; a null allianceId always gives false.
			IsOwnAlliance.Set(allianceId.HasValue && user.Alliance.HasAlliance && allianceId == user.Alliance.Id);
			base.Set(user, allianceId);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			// Tactics changes are added to the events this context listens to, on top of whatever
			// the base subscribes.
			Subscriber.Enable(user.Alliance.Tactics.OnChanged);
		}
		protected override void Refresh(UserReadGuard user)
		{
			// Reruns Set rather than only refilling, so IsOwnAlliance is recomputed if membership
			// changed.
			Set(user, AllianceId);
		}
		protected override void FillData(UserReadGuard user, List<AllianceTacticsEffect> effects)
		{
			List<AllianceEffectsForm.EffectItemBaseContext.State> buffs, debuffs;
			AllianceTacticsHelper.FillEffectsLists(effects, out buffs, out debuffs);
			// Counts are sums of each state's Count, not the number of states; two buff states
			// with counts 2 and 3 give BuffCount 5.
			BuffCount.Set(GetEffectsCount(buffs));
			DebuffCount.Set(GetEffectsCount(debuffs));
			BuffString.Set(GetStringValue(BuffCount.Value));
			DebuffString.Set(GetStringValue(DebuffCount.Value));

			var bonus = AllianceId == null ? null : user.Alliance.Tactics.GetEffectsBonus(AllianceId.Value);
			// The button needs all of these: the user's alliance id equals AllianceId, at least
			// one buff either active or available through the bonus, and the alliance passing
			// IsAvailableAlliance.
			ShowButton.Set(user.Alliance.UserAllianceId == AllianceId && ((BuffCount.Value > 0 || (bonus != null && bonus.BuffsCount > 0)) && AllianceId != null && IsAvailableAlliance(user, AllianceId.Value)));
			AvailableBuffCount.Set(bonus != null ? bonus.BuffsCount : 0);
			AvailableDebuffCount.Set(bonus != null ? bonus.DebuffsCount : 0);

			// Other alliances get no expiry time, and SetTime runs only when a time was found.
			TimeToExpire = IsOwnAlliance.Value ? GetExperationTime(bonus, effects) : (DateTime?)null;
			if (IsOwnAlliance.Value && TimeToExpire.HasValue)
				SetTime();
		}

		private static DateTime? GetExperationTime(TacticsEffectsBonuses bonus, List<AllianceTacticsEffect> effects)
		{
			// A bonus expiry wins outright; without a bonus the earliest ToTime among the effects
			// is used, so effects ending in 5 and 2 hours give the 2-hour one. No bonus and no
			// effects gives null.
			DateTime? experationTime = null;

			if (bonus != null)
				experationTime = bonus.ExpirationDate;
			else
				if (!effects.IsNullOrEmpty())
					foreach (var effect in effects)
						if (experationTime == null || (experationTime != null && effect.ToTime < experationTime.Value))
							experationTime = effect.ToTime;

			return experationTime;
		}
		private static int GetEffectsCount(IEnumerable<AllianceEffectsForm.EffectItemBaseContext.State> effects)
		{
			if (effects == null)
				return 0;
			var count =0;
			foreach (var state in effects)
			{
				count += state.Count;
			}
			return count;
		}
		private static string GetStringValue(int value)
		{
			// Zero or negative counts display as a dash: 0 becomes "-", while 4 becomes "4".
			return value > 0 ? value.ToString() : "-";
		}

		public void OpenClanBonuses()
		{
			AppViewModel.Forms.Open(FormType.ClanBonusesForm);
		}
		public void OpenEffectsPopup()
		{
			if (AllianceId != null)
				AppViewModel.Popups.Open(PopupType.AllianceEffectsPopup, new AllianceEffectsPopupContext.State(AllianceId.Value));
		}
	}
}
