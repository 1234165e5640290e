/*
 * Popup listing the tactics buffs and debuffs active on one alliance, chosen by State.AllianceId,
 * and what the user may add to it. Refresh reads the alliance note and tactics data, fills both
 * lists through AllianceTacticsHelper, derives the protection counters, then picks a States value.
 * GetState reads HasMaxProtection and the filled lists, so it has to run after them. On each
 * normalized update, RefreshOnNormalized shows the time left until the earliest stored effect time
 * and closes the popup once it has passed. OnChangeEffectsClick opens the full effects form for
 * the same alliance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups.AllianceEffectsPopup;
namespace Assets.Mobile.ViewModel.Base.Popups
{
	public class AllianceEffectsPopupContext : PopupContextRefreshable<AllianceEffectsPopupContext.State>
	{
		#region Inner types

		public enum States
		{
			ReadOnly,
			CanAddBuff,
			CanAddDebuff,
		}
		
		public class State
		{
			public long AllianceId;
			public State(long aid)
			{
				AllianceId = aid;
			}
		}

		#endregion

		#region Private fields

		private int? _tournamentPrototypeId;
		private DateTime? _time;
		public readonly ContextList<EffectItemSimpleContext> BuffList = new ContextList<EffectItemSimpleContext>();
		public readonly ContextList<EffectItemSimpleContext> DebuffList = new ContextList<EffectItemSimpleContext>();
		public readonly Forms.Embassy.Emblem.AllianceEmblemContext Emblem = new Forms.Embassy.Emblem.AllianceEmblemContext();
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly IntProperty StateId = new IntProperty();
		public readonly BoolProperty ShowPermissionText = new BoolProperty();
		public readonly BoolProperty IsOwnAllliance = new BoolProperty();
		public readonly IntProperty DebuffProtectionValue = new IntProperty();
		public readonly IntProperty ProtectionCount = new IntProperty();
		public readonly BoolProperty HasDebuffProtection = new BoolProperty();
		public readonly BoolProperty HasMaxProtection = new BoolProperty();

		#endregion

		/// <summary>
		/// Refresh runs again whenever tactics change; the time text is updated on normalized user
		/// updates.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.Tactics.OnChanged);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			TimeSpan? time = null;
			if (_time != null)
			{
				// _time comes from the last Refresh. When that time is reached the popup closes,
				// though the time text is still set below.
				var span = _time - AppModel.ServerTime.UtcNow;
				time = span;
				if (time.Value.TotalSeconds <= 0)
				{
					ClosePopup();
				}
			}

			Time.Set(GetTimeString(time));

		}

		protected override void Refresh(UserReadGuard user)
		{
			// Without a state there is no alliance to show, so every property keeps its previous
			// value.
			if (CurrentState == null)
				return;

			_tournamentPrototypeId = user.Alliance.Tactics.GetTacticsTournamentPrototypeId();
			IsOwnAllliance.Set(user.Alliance.UserAllianceId == CurrentState.AllianceId && user.Alliance.UserAllianceId != null);

			var alliance = AppModel.AllianceNotes[CurrentState.AllianceId];

			var ownBonus = user.Alliance.Tactics.EffectsBonus;
			var bonus = user.Alliance.Tactics.GetEffectsBonus(alliance);
			// The hint shows when the user's own alliance holds buffs, but the user lacks tactics
			// permissions or is on trial.
			ShowPermissionText.Set(user.Alliance.HasAlliance && ownBonus != null && ownBonus.BuffsCount > 0 && (!user.Alliance.Tactics.HasTacticsPermissions() || user.Alliance.UserIsTrial));
			DebuffProtectionValue.Set(GetDebufProtectionValue(bonus));

			var effectList = user.Alliance.Tactics.GetActiveEffects(alliance);
			_time = AllianceTacticsHelper.GetTime(effectList);

			List<EffectItemBaseContext.State> buffList;
			List<EffectItemBaseContext.State> debuffList;
			AllianceTacticsHelper.FillEffectsLists(effectList, out buffList, out debuffList);
			BuffList.Set(user, buffList);
			DebuffList.Set(user, debuffList);
			var debuffsCount = 0;
			// Items can stack, so the total comes from each row's Count and not from the number of
			// rows.
			foreach (var debuffItem in DebuffList)
			{
				debuffsCount += debuffItem.Count;
			}
			// Example: AllianceDebuffsTotal 10, MaxDebuffsNumber 6 and two applied debuffs give a
			// protection value of 4 and a count of 8. 4 + 2 < 10, so HasDebuffProtection is false.
			// HasMaxProtection is also false. With no bonus data the count is 0.
			ProtectionCount.Set(bonus != null && bonus.MaxDebuffsNumber != null ? (bonus.MaxDebuffsNumber.Value + debuffsCount) : 0);

			{
				var allTotalDebuffsCount = StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal;
				HasDebuffProtection.Set(DebuffProtectionValue + debuffsCount >= allTotalDebuffsCount);
				HasMaxProtection.Set(DebuffProtectionValue >= allTotalDebuffsCount);

				// The value is stored as an int so the view can switch on it.
				StateId.Set((int)GetState(user, alliance));
				if (alliance != null)
				{
					AllianceName.Set(alliance.Name);
					ShortName.Set(alliance.ShortName);
					Emblem.Set(alliance.Logo, CurrentState.AllianceId, alliance.Name);
				}
			}
		}

		/// <summary>
		/// Protection is the part of the debuff total the alliance can no longer receive. With
		/// total 10 and MaxDebuffsNumber 6 it is 4. With no bonus or no limit it is 0.
		/// </summary>
		private static int GetDebufProtectionValue(TacticsEffectsBonuses bonus)
		{
			if (bonus == null || bonus.MaxDebuffsNumber == null)
			{
				return 0;
			}
			return StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal - 
			bonus.MaxDebuffsNumber.Value;
		}

		/// <summary>
		/// When effects can't be applied the state is ReadOnly. For a foreign alliance it is
		/// CanAddDebuff unless protection is at maximum. For the own alliance it is CanAddBuff
		/// while the summed buff counts stay below AllianceBuffsTotal.
		/// </summary>
		private States GetState(UserReadGuard user,AllianceNote note)
		{
			if (note == null || !CanApplyEffects(user, note))
				return States.ReadOnly;

			if (note.Id != user.Alliance.UserAllianceId || user.Alliance.UserAllianceId == null)
			{
				return HasMaxProtection ? States.ReadOnly : States.CanAddDebuff;
			}

			var buffsCount = 0;
			foreach (var buffItem in BuffList)
			{
				buffsCount += buffItem.Count;
			}

			return StaticData.Current.AllianceData.TacticsData.AllianceBuffsTotal > buffsCount 
				? States.CanAddBuff : States.ReadOnly;
		}

		/// <summary>
		/// If the tactics wrapper allows it, the answer is true. Otherwise a foreign alliance
		/// without its own bonus still qualifies when the user's alliance has debuffs to spend. The
		/// target must also carry between one and total minus one debuffs, and one of its active
		/// effects must share the user's tournament prototype.
		/// </summary>
		private bool CanApplyEffects(UserReadGuard user, AllianceNote note)
		{
			if (note == null)
				return false;
			var wrapper = user.Alliance.Tactics;

			if (wrapper.CanApplyEffects(note))
				return true;


			var bonus = wrapper.GetEffectsBonus(note);
			if (bonus != null || user.Alliance.UserAllianceId == note.Id)
				return false;
            
			// Свой альянс должен принадлежать турниру и иметь бафы для их наложения
			var ownBonus = wrapper.EffectsBonus;
			if (ownBonus == null || ownBonus.DebuffsCount <= 0)
				return false;

			// Если дебаффы максимальны
			var debuffsCount = 0;
			foreach (var debuffItem in DebuffList)
			{
				debuffsCount += debuffItem.Count;
			}
			// A target with no debuffs yet is also refused on this path.
			if (debuffsCount == 0 || debuffsCount >= StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal)
				return false;

			return wrapper.GetActiveEffects(note).Any(x => x.TournamentPrototypeId == ownBonus.TournamentPrototypeId);
		}

		private static string GetTimeString(TimeSpan? time)
		{
			// With no stored effect time the label is empty.
			return time == null ? string.Empty : time.Value.GetDateTimeString(DateFormatModes.ThreeValues, false, false, false, true);
		}

		#region Commands

		public void OnChangeEffectsClick()
		{
			// The prototype id is taken in Refresh; when none was found the click does nothing.
			if (_tournamentPrototypeId == null)
				return;

			AppViewModel.Forms.Open(FormType.AllianceEffectsForm, new AllianceEffectsFormContext.State{ AllianceId = CurrentState.AllianceId});
			ClosePopup();
		}
		#endregion
	}
}
