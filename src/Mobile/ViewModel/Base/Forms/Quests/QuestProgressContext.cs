/*
 * Feeds the progress bar of one quest row. From a referenced quest state it works out the fraction
 * done, seconds left, a caption and whether the bar shows, and it offers a boost context for the
 * object the quest waits on. Set stores the state reference, clears the cached object references
 * and marks the context for a resubscribe. Subscribe listens for changes to that quest state, for
 * normalized ticks while the quest is not completed, and for unit state changes when a dynamic
 * mine completion exists. Both refresh paths run UpdateProgress, but only the full Refresh writes
 * ProgressValue and LeftSeconds and rebuilds ProgressBoost.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
	public class QuestProgressContext : RefreshableContext
	{
		/// <summary>
		/// Progress as a fraction, so 50 percent is stored as 0.5.
		/// </summary>
		public readonly FloatProperty ProgressValue = new FloatProperty();
		/// <summary>
		/// Remaining seconds of the construction, troop order or ability the quest waits on, or 0
		/// when there is no timer.
		/// </summary>
		public readonly FloatProperty LeftSeconds = new FloatProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly BoolProperty Visibility = new BoolProperty();
		/// <summary>
		/// Holds null when no scene object, troop order or ability was found for the quest.
		/// </summary>
		public readonly VariableContext<QuestBoostBaseContext> ProgressBoost = new VariableContext<QuestBoostBaseContext>(null);

		/// <summary>
		/// References to what the quest waits on, filled by UpdateProgress and
		/// GetConstructionProgressInfo and cleared only by Set. A value found once stays until a
		/// new quest is set.
		/// </summary>
		private UserRef<QuestState> _questStateRef;
		private UserRef<SceneObject> _requiredSoRef;
		private UserRef<TroopsOrder> _requiredTroopOrderRef;
		private UserRef<Ability> _requiredAbilityRef;
		/// <summary>
		/// Required count from the last UpdateProgress, handed to the boost context.
		/// </summary>
		private int _requiredObjectsAmount;

		/// <summary>
		/// The cached refs are reset here so that GetBoostContext cannot pick an object found for
		/// the previous quest.
		/// </summary>
		public void Set(UserRef<QuestState> questStateRef)
		{
			_questStateRef = questStateRef;
			_requiredSoRef.Reset();
			_requiredAbilityRef.Reset();
			_requiredTroopOrderRef.Reset();

			MarkAsDirtyAndResubscribe();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Nothing is subscribed while the app is inactive or before Set has supplied a state.
			if(!AppModel.IsActive || _questStateRef.IsNull)
			{
				return;
			}

			QuestState targetQuestState = _questStateRef.Get(user);
			Subscriber.Enable(user.Quests.QuestStateChanged, targetQuestState);

			// A completed quest shows no bar, so it skips normalized ticks.
			if(targetQuestState.StateId != QuestStateId.Completed)
				Subscriber.EnableOnNormalized();

			// When a dynamic mine completion exists, unit state changes also trigger a refresh.
			if(user.Quests.GetCompletionByDynamicMine(targetQuestState) != null)
				Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if(_questStateRef.IsNull)
				return;

			// Passes false so the bar value and seconds are left untouched. Only the caption,
			// visibility and _requiredObjectsAmount change on this path.
			UpdateProgress(user, _questStateRef.Get(user), out _requiredObjectsAmount, false);

			// Once the bar is hidden, per-tick refreshing stops until the next resubscribe.
			if(!Visibility.Value)
				Subscriber.DisableOnNormalized();
		}

		protected override void Refresh(UserReadGuard user)
		{
			if(_questStateRef.IsNull)
				return;

			QuestState targetQuestState = _questStateRef.Get(user);
			UpdateProgress(user, targetQuestState, out _requiredObjectsAmount, true);

			// Built after UpdateProgress because that call fills the cached refs the boost context
			// is chosen from.
			ProgressBoost.SetValue(GetBoostContext(_questStateRef, _requiredObjectsAmount));
		}

		/// <summary>
		/// One completion source sets the counts, tested in this order: final tutorial quest
		/// (prototype id -1), building, troops, stats, battle, raid location, then technology or
		/// dynamic mine. With a required count of 0 or 1, the fraction comes from the timer of the
		/// awaited object. Above 1 it is done over required, so 3 of 5 gives 0.6.
		/// </summary>
		private void UpdateProgress(UserReadGuard user, QuestState state, out int requiredAmount, bool needUpdateProgressVal)
		{
			requiredAmount = 0;
			if(state == null)
				return;

			QuestCompletionByBuilding byBuilding = user.Quests.GetCompletionByBuilding(state);
			QuestCompletionByTroops byTroops = user.Quests.GetCompletionByTroops(state);
			QuestCompletionByTechnology byTechnology = user.Quests.GetCompletionByTechnology(state);
			QuestCompletionByStats byStats = user.Quests.GetCompletionByStats(state);
			QuestCompletionByBattle byBattle = user.Quests.GetCompletionByBattle(state);
			QuestCompletionRaidLocation byRaidLocation = user.Quests.GetCompletionByRaidLocation(state);
			QuestCompletionDynamicMine byDynamicMine = user.Quests.GetCompletionByDynamicMine(state);

			int doneAmount = 0;
			double progressValue = 0;
			TimeSpan? leftTime = null;
			SceneObject sceneObject = null;

			if(state.PrototypeId == -1)
			{
				GetFinalTutorialQuestInfo(user, out requiredAmount, out doneAmount);
			}
			else if(byBuilding != null)
			{
				sceneObject = RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, state);
				GetBuildingProgressInfo(user, byBuilding, out requiredAmount, out doneAmount, sceneObject);
			}
			else if(byTroops != null)
			{
				GetTroopsProgressInfo(byTroops, out requiredAmount, out doneAmount);
				sceneObject = user.Buying.GetBuyingObject(StaticData.GetObjectType((int)byTroops.TroopsTypeId));
			}
			else if(byStats != null)
			{
				GetStatsProgressInfo(user, byStats, out requiredAmount, out doneAmount);
			}
			else if(byBattle != null)
			{
				GetBattleProgressInfo(byBattle, state.StateId, out requiredAmount, out doneAmount);
			}
			else if(byRaidLocation != null)
			{
				GetRaidsProgressInfo(byRaidLocation, out requiredAmount, out doneAmount);
			}
			else
			{
				// Technology quests set only the scene object and leave both counts at 0, so they
				// always take the timer path below.
				if(byTechnology != null)
					sceneObject = user.Technologies[byTechnology.SotId];
				else if(byDynamicMine != null)
					GetDynamicMineProgressInfo(byDynamicMine, out requiredAmount, out doneAmount);
			}

			// Only a found object replaces the cached ref; a null result keeps whatever an earlier
			// update stored.
			if(sceneObject != null)
			{
				_requiredSoRef = new UserRef<SceneObject>(user, sceneObject);
			}
			
			if(requiredAmount <= 1)
				GetConstructionProgressInfo(user, state, sceneObject, out progressValue, out leftTime);
			else if(requiredAmount > 0)
				progressValue = (float)doneAmount / (float)requiredAmount;

			if(needUpdateProgressVal)
			{
				ProgressValue.Set((float)progressValue);
				LeftSeconds.Set(leftTime == null ? 0 : (float)leftTime.Value.TotalSeconds);
			}

			Title.Set(GetTitleString(leftTime, doneAmount, requiredAmount));
			// Visibility is set on both refresh paths, and RefreshOnNormalized reads it to decide
			// whether to keep ticking.
			Visibility.Set(GetProgressVisibility(state.StateId, progressValue, requiredAmount, leftTime));
		}

		/// <summary>
		/// Required count comes from static data, or 0 when it is unset. Done count comes from the
		/// user's completed tutorial quests.
		/// </summary>
		private static void GetFinalTutorialQuestInfo(UserReadGuard user, out int requiredAmount, out int doneAmount)
		{
			int? tutotialQuestsCount = StaticData.Current.QuestData.TutotialQuestsCount;
			requiredAmount = tutotialQuestsCount == null ? 0 : tutotialQuestsCount.Value;
			doneAmount = user.Quests.GetCompletedTutorialQuestsAmount();
		}

		/// <summary>
		/// When CountBuilt is negative and the object is known, the count is taken from the
		/// sector's buildings of that type and level. Otherwise CountBuilt is used as is, even when
		/// negative.
		/// </summary>
		private static void GetBuildingProgressInfo(UserReadGuard user, QuestCompletionByBuilding byBuilding, out int requiredAmount, out int doneAmount, SceneObject so)
		{
			requiredAmount = byBuilding.CountRequired;
			doneAmount = byBuilding.CountBuilt < 0 && so != null
				? user.Sector.GetBuildings(so.TypeId, byBuilding.Level).Count()
				: byBuilding.CountBuilt;
		}
      
		private static void GetTroopsProgressInfo(QuestCompletionByTroops completionByTroops, out int requiredAmount, out int doneAmount)
		{
			requiredAmount = (int)completionByTroops.CountRequired;
			doneAmount = GetBuildAmount((int)completionByTroops.CountBuilt, requiredAmount);
		}

		private static void GetStatsProgressInfo(UserReadGuard user, QuestCompletionByStats completionbyStats, out int requiredAmount, out int doneAmount)
		{
			var value = (int)user.Stats.GetValue(completionbyStats.StatsTypeId);
			doneAmount = GetBuildAmount(value, (int)completionbyStats.ValueRequired);
			requiredAmount = (int)completionbyStats.ValueRequired;
		}

		private static void GetRaidsProgressInfo(QuestCompletionRaidLocation completionbyRaids, out int requiredAmount, out int doneAmount)
		{
			requiredAmount = 0;
			doneAmount = 0;
			if(!completionbyRaids.InitialLocationsCount.HasValue)
				return;
			requiredAmount = completionbyRaids.InitialLocationsCount.Value;
			// Counts cleared locations, so 5 initial with 2 left gives 3 of 5. Without an initial
			// count both values stay 0 and the timer path is used.
			doneAmount = completionbyRaids.InitialLocationsCount.Value - completionbyRaids.LocationsLeft;
		}
		
		private static void GetDynamicMineProgressInfo(QuestCompletionDynamicMine completionbyDynamicMine, out int requiredAmount, out int doneAmount)
		{
			requiredAmount = 0;
			doneAmount = 0;
			// Without a target both values stay 0, and a missing collected amount counts as 0.
			if(!completionbyDynamicMine.ResourcesToCollect.HasValue)
				return;

			requiredAmount = (int)completionbyDynamicMine.ResourcesToCollect.Value;
			doneAmount = completionbyDynamicMine.ResourcesCollected.HasValue ? (int)completionbyDynamicMine.ResourcesCollected.Value : 0;
		}

		/// <summary>
		/// Later blocks overwrite earlier ones, so power points win over resources, and resources
		/// win over the robbery count. The robbery count applies only when no resource target
		/// exists.
		/// </summary>
		private static void GetBattleProgressInfo(QuestCompletionByBattle completionbyBattle, QuestStateId stateId, out int requiredAmount, out int doneAmount)
		{
			requiredAmount = 0;
			doneAmount = 0;
			double resourcesAmount;

			if(completionbyBattle.InitialRobberyCount != null && completionbyBattle.TargetResources == null)
			{
				requiredAmount = completionbyBattle.InitialRobberyCount.Value;
				doneAmount = GetBuildAmount(completionbyBattle.RobberyCount, requiredAmount);
			}

			if(completionbyBattle.TargetResources != null)
			{
				// A completed quest reports the full target, so it reads as done whatever amount
				// was gathered.
				resourcesAmount = stateId == QuestStateId.Completed
					? completionbyBattle.TargetResources.Value
					: completionbyBattle.GotResources;
				requiredAmount = (int)completionbyBattle.TargetResources.Value;
				doneAmount = GetBuildAmount((int)resourcesAmount, requiredAmount);
			}

			if(completionbyBattle.TargetPowerPoints != null)
			{
				requiredAmount = (int)completionbyBattle.TargetPowerPoints.Value;
				// Done is the target minus what is left, capped at the target: a target of 50 with
				// 10 left gives 40.
				doneAmount = Math.Min((int)(completionbyBattle.TargetPowerPoints.Value - completionbyBattle.LeftPowerPoints),
					(int)completionbyBattle.TargetPowerPoints.Value);
			}
		}

		/// <summary>
		/// Timer path for quests needing at most one object. Building and technology quests read
		/// the passed scene object. Troop quests look up the matching order and ability quests the
		/// dragon ability, then cache that ref for GetBoostContext.
		/// </summary>
		private void GetConstructionProgressInfo(UserReadGuard user, QuestState state, SceneObject sceneObject, out double progressValue, out TimeSpan? leftTime)
		{
			leftTime = null;
			progressValue = 0;

			QuestCompletionByBuilding byBuilding = user.Quests.GetCompletionByBuilding(state);
			QuestCompletionByTroops byTroops = user.Quests.GetCompletionByTroops(state);
			QuestCompletionByTechnology byTechnology = user.Quests.GetCompletionByTechnology(state);
			QuestCompletionByAbility byAbility = user.Quests.GetCompletionByAbility(state);

			var soHasProgress = (byBuilding != null || byTechnology != null);
			if(soHasProgress)
			{
				GetSoConstructionInfo(sceneObject, out progressValue, out leftTime);
			}
			else if(byTroops != null)
			{
				TroopsOrder requiredOrder = TroopsHelper.GetRequiredOrder(user, byTroops);

				GetTroopsOrderProgress(requiredOrder, out progressValue, out leftTime);
				_requiredTroopOrderRef = new UserRef<TroopsOrder>(user, requiredOrder);
			}
			else if(byAbility != null)
			{
				Ability ability = user.Dragon.GetAbility(byAbility.AbilityId);

				GetAbilityProgress(ability, out progressValue, out leftTime);
				_requiredAbilityRef = new UserRef<Ability>(user, ability);
			}
		}

		private static void GetTroopsOrderProgress(TroopsOrder requiredOrder, out double progressValue, out TimeSpan? leftTime)
		{
			progressValue = 0;
			leftTime = null;

			if(requiredOrder == null)
				return;

			// Progress arrives as a percentage. Left time is copied even when progress is missing.
			if(requiredOrder.ConstructionInfo.Progress.HasValue)
				progressValue = GetProgressValue(requiredOrder.ConstructionInfo.Progress.Value);

			leftTime = requiredOrder.ConstructionInfo.LeftTime;
		}

		private static void GetAbilityProgress(Ability ability, out double progressValue, out TimeSpan? leftTime)
		{
			progressValue = 0;
			leftTime = null;
			// The ability needs both progress and left time, otherwise it reports no progress.
			if(ability != null && ability.ConstructionInfo.Progress.HasValue && ability.ConstructionInfo.LeftTime.HasValue)
			{
				progressValue = GetProgressValue(ability.ConstructionInfo.Progress.Value);
				leftTime = ability.ConstructionInfo.LeftTime;
			}
		}

		/// <summary>
		/// Priority runs scene object, then troop order, then ability. Null means no boost is
		/// offered.
		/// </summary>
		private QuestBoostBaseContext GetBoostContext(UserRef<QuestState> questStateRef, int requiredObjectsAmount)
		{
			if(!_requiredSoRef.IsNull)
				return new SoQuestBoostContext(_requiredSoRef, questStateRef, requiredObjectsAmount);
			if(!_requiredTroopOrderRef.IsNull)
				return new TroopsOrderQuestBoostContext(_requiredTroopOrderRef, questStateRef, requiredObjectsAmount);
			return _requiredAbilityRef.IsNull
				? null
				: new AbilityQuestBoostContext(_requiredAbilityRef, questStateRef, requiredObjectsAmount);
		}
  
		/// <summary>
		/// Clamps to the range 0 to countRequired: 7 of 5 gives 5, and -2 gives 0.
		/// </summary>
		private static int GetBuildAmount(int countBuilt, int countRequired)
		{
			return countBuilt > countRequired
					? countRequired
                    : countBuilt >= 0 ? countBuilt : 0;
		}

		/// <summary>
		/// Percent to fraction, so 45 gives 0.45.
		/// </summary>
		private static double GetProgressValue(int progressValue)
		{
			return progressValue / 100f;
		}

		/// <summary>
		/// A quest needing more than one object shows done and required through the localized
		/// format. Otherwise it shows the remaining time, or a blank when one second or less
		/// remains or there is no timer.
		/// </summary>
		private static string GetTitleString(TimeSpan? leftTimeSpan, int doneAmount, int requiredAmount)
		{
			if(requiredAmount > 1)
				return Localizer.Instance.Localize("forms-quests-progressFormat", doneAmount, requiredAmount);

			if(leftTimeSpan == null) return string.Empty;

			return leftTimeSpan.Value.TotalSeconds > 1
				? FormatHelper.GetDateTimeString(leftTimeSpan.Value, DateFormatModes.Full, true, false, false, false)
				: string.Empty;
		}

		private static bool GetProgressVisibility(QuestStateId questStateId, double progressValue, int requiredAmount, TimeSpan? leftTime)
		{
			// Never shown for a completed quest. Otherwise shown when there is progress, a count
			// above 1, or time left.
			return questStateId != QuestStateId.Completed 
				&& (progressValue > 0 || requiredAmount > 1 || leftTime != null && leftTime.Value.TotalSeconds > 0);
		}
  
		private static void GetSoConstructionInfo(SceneObject sceneObject, out double progressValue, out TimeSpan? leftTime)
		{
			progressValue = 0;
			leftTime = null;
			
			if(sceneObject == null || sceneObject.ConstructionInfo == null)
				return;
  
			// A broken building reports no progress even when it has construction info.
			if(sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken)
				return;   
			
			// Both values are needed; with only one, the bar stays at 0 and no time is shown.
			if(sceneObject.ConstructionInfo.Progress != null && sceneObject.ConstructionInfo.LeftTime != null)
			{
				progressValue = sceneObject.ConstructionInfo.Progress.Value / 100f;
				leftTime = sceneObject.ConstructionInfo.LeftTime;
			}
		}
	}
}
