/*
 * Drives one raid-location entry on the radar screen. Set copies a RaidLocation and the reading
 * user into bindable properties: name, sprite, coordinates, distance, level, strength label and
 * force, and, for story locations, the matching story step and its rewards. The stored location
 * id, map position and story step are then used by the action methods. Those methods open the
 * troops-sending form, move the map to the location (asking first unless the id is 1 to 6), or
 * open the side-mission form. A companion extension class maps location type ids to sprite indexes
 * and sprite names.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
	/// <summary>
	/// Bindable view-model for a single raid location; every public property is filled by Set and
	/// keeps its previous value whenever Set returns early.
	/// </summary>
	public class RaidLocationContext : RefreshableContext, ISettableContext2<RaidLocation>
	{
		#region Fields

		/// <summary>
		/// Strength bounds accepted by Set; anything outside 1 to 5 is ignored rather than shown.
		/// </summary>
		public const int MinStrengh = 1;
		public const int MaxStrengh = 5;
		/// <summary>
		/// Location ids from 1 up to this value skip the confirmation dialog in OnMoveToMap and go
		/// straight to the map.
		/// </summary>
		private const int TutorialLocationId = 6;

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty TextureName = new StringProperty();
		public readonly StringProperty Coords = new StringProperty();
		public readonly StringProperty Range = new StringProperty();
		public readonly StringProperty Status = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly BoolProperty IsAttacking = new BoolProperty();
		public readonly IntProperty Force = new IntProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();
		public readonly BoolProperty IsLastInList = new BoolProperty();
		public readonly BoolProperty IsSideMission = new BoolProperty();
		public readonly ContextList<TrophyItemRegularContext> RewardCollection = new ContextList<TrophyItemRegularContext>();

		/// <summary>
		/// Kept from the last Set so the troops-sending and map actions can target the location
		/// after the model object is gone.
		/// </summary>
		private long _raidLocationId;
		private MapPos _position;

		/// <summary>
		/// Story step resolved in Set for story locations; null when the location is not a story
		/// one or its story or step is not in static data, which blocks OpenSideMission.
		/// </summary>
		private RaidLocationStoryTypeStep _storyStep;
		#endregion

		#region Enums

		/// <summary>
		/// Values written to Force; None is never assigned here, and strengths 4 and 5 share High.
		/// </summary>
		public enum LocationForce
		{
			None = 0,
			Low = 1,
			LowerMiddle = 2,
			UpperMiddle = 3,
			High = 4
		}

		#endregion

		#region Methods

		public void Set(UserReadGuard user, RaidLocation raidLocation)
		{
			// A null argument or an out-of-range strength leaves the context untouched, so the
			// view keeps showing the previous location.
			if (raidLocation == null || user == null
				|| raidLocation.Strength > MaxStrengh || raidLocation.Strength < MinStrengh)
				return;
			
			_raidLocationId = raidLocation.Id;
			_position = raidLocation.MapPos;

			SetTypeInfo(raidLocation.Type);

			Coords.Set(LocationsHelper.GetMapPosString(raidLocation.MapPos));
			// Distance from the user's map position, rounded to two decimals, e.g. 3.14159 becomes
			// 3.14 before being put into the localized range text.
			Range.SetLocalizedValue("forms-radar-rangeValue", Math.Round(user.MapPos.GetDistance(raidLocation.MapPos), 2));
			Level.Set(raidLocation.Level);
			AvatarIndex.Set(raidLocation.TypeId.GetSpriteId());
			IsLastInList.Set(false);
				
			// A closed location gets the destroyed sprite; otherwise story locations pick a tower
			// sprite by attack or defence, and the rest use the type-numbered sprite.
			TextureName.Set(raidLocation.TypeId.GetRaidLocationSpriteName(raidLocation.Closed, raidLocation.StoryInfo != null,
				raidLocation.KindId == RaidLocationKindId.Attacking));
			
			// Also sets Force as a side effect, so Status and Force always come from the same
			// strength.
			Status.Set(MakeStrengthStringAndForce(raidLocation.Strength));
			IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);

			IsSideMission.Set(raidLocation.StoryInfo != null);
			if (IsSideMission)
			{
				// Cleared first so a failed lookup below cannot leave the step from an earlier Set
				// in place.
				_storyStep = null;
				var story = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(type => type.StoryId == raidLocation.StoryInfo.StoryId);
				if (story == null)
					return;

				_storyStep = story.Steps.FirstOrDefault(step => step.StepId == raidLocation.StoryInfo.StepId);
				if (_storyStep == null)
					return;

				// Attacking story locations show the step's attacking bonus and defensive ones the
				// defensive bonus as the reward list.
				var bonus = raidLocation.KindId == RaidLocationKindId.Attacking ? _storyStep.AttackingLocationBonus : _storyStep.DefensiveLocationBonus;
				RewardCollection.Set(user, TrophiesHelper.GetTrophyItemContexts(user, bonus));
			}
		}

		/// <summary>
		/// Maps strength to a Force value and a status text. For example, strength 2 sets Force to
		/// LowerMiddle and returns the strength prefix plus the level-2 text joined by a space.
		/// Strength 5 returns the not-checked text without the prefix. Set's range check keeps the
		/// throwing branch from being reached through it.
		/// </summary>
		private String MakeStrengthStringAndForce(int strength)
		{
			switch (strength)
			{
				case 1:
					Force.Set((int) LocationForce.Low);
					return GetLocalizedText("forms-radar-raidLocation-strengthLevel-1");

				case 2:
					Force.Set((int) LocationForce.LowerMiddle);
					return GetLocalizedText("forms-radar-raidLocation-strengthLevel-2");

				case 3:
					Force.Set((int) LocationForce.UpperMiddle);
					return GetLocalizedText("forms-radar-raidLocation-strengthLevel-3");

				case 4:
					Force.Set((int) LocationForce.High);
					return GetLocalizedText("forms-radar-raidLocation-strengthLevel-4");
					
				case 5:
					Force.Set((int) LocationForce.High);
					return Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel-notChecked");
				default:
					throw new InvalidOperationException("Error! Strength value must be between 1 and 5");
			}
		}

		/// <summary>
		/// Virtual so a derived context can show more of the location type than its name.
		/// </summary>
		protected virtual void SetTypeInfo(RaidLocationType type)
		{
			Name.Set(type.Name);
		}

		/// <summary>
		/// Prefixes the level-specific text with the shared strength caption, separated by one
		/// space.
		/// </summary>
		private static string GetLocalizedText(string key)
		{
			return string.Format("{0} {1}", Localizer.Instance.Localize("forms-radar-raidLocation-strengthLevel"), Localizer.Instance.Localize(key));
		}

		/// <summary>
		/// Does nothing while the app model is inactive; otherwise requests the troops form and
		/// then closes every open popup.
		/// </summary>
		public void Action()
		{
			if (!AppModel.IsActive)
				return;

			OpenTroopsSendingForm();
			AppViewModel.CloseAllPopups();
		}

		public void OnMoveToMap()
		{
			// Ids 1 to 6 go to the map directly; every other id asks the user first.
			if (_raidLocationId > 0 && _raidLocationId <= TutorialLocationId)
			{
				GoToMap();
				return;
			}

			// Yes moves to the map and No opens the troops-sending form instead; any other dialog
			// result does nothing.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
			{
				switch (result)
				{
					case DialogResult.Yes:
						GoToMap();
						break;
					case DialogResult.No:
						OpenTroopsSendingForm();
						break;
				}
			}, null, null, false, ButtonColor.Red);
		}

		void GoToMap()
		{
			// Closes open forms synchronously before the map is opened at the stored position.
			AppViewModel.Forms.CloseSync();
			AppViewModel<MainSceneManager>.Impl.OpenMap(_position, 0);
		}

		private void OpenTroopsSendingForm()
		{
			// The user guard is only held for the on-map check and is released before the form
			// opens; if the user is not on the map, no form is opened.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
					return;
			}

			// Attacking locations are robbed, and defensive locations get reinforcements, as the
			// battle report's repeat button does.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State()
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = _raidLocationId,
					MapObjTypeId = MapObjectTypeId.RaidLocation
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll
				},
				OrderId = IsAttacking ? TroopsOrderId.Robbery : TroopsOrderId.Reinforcement,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		/// <summary>
		/// Opens the side-mission form only when story raids are enabled, Set resolved a story
		/// step, and the user has a completion record for that same story and step.
		/// </summary>
		public void OpenSideMission()
		{
			if (!AppModel.Settings.Features.StoryRaidsEnabled || !IsSideMission || _storyStep == null)
				return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (user.Quests.RaidStoryState.Completions
					.FirstOrDefault(completion => completion.RaidLocation.StoryId == _storyStep.StoryId && completion.RaidLocation.StepId == _storyStep.StepId) == null)
					return;
			}

			AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State() {StoryId = _storyStep.StoryId, StepId = _storyStep.StepId});
		}

		#endregion Methods
	}

	#region Extensions

	/// <summary>
	/// Lookups that turn a raid location type id into the values its visuals need.
	/// </summary>
	public static class RaidLocationTypeIdExtension
	{
		#region Methods

		/// <summary>
		/// Several type ids share one sprite index, and any id not listed returns 0.
		/// </summary>
		public static int GetSpriteId(this RaidLocationTypeId id)
		{
			switch (id)
			{
				case RaidLocationTypeId.RaidersCamp:
				case RaidLocationTypeId.AttackingLocation6:
				case RaidLocationTypeId.DefensiveLocation6:
					return 1;

				case RaidLocationTypeId.AbandonedBase:
				case RaidLocationTypeId.AttackingLocation3:
				case RaidLocationTypeId.DefensiveLocation3:
					return 2;

				case RaidLocationTypeId.RuinsOfMetropolis:
					return 3;

				case RaidLocationTypeId.MutantsLair:
					return 4;

				case RaidLocationTypeId.TrackingStation:
				case RaidLocationTypeId.AttackingLocation15:
				case RaidLocationTypeId.DefensiveLocation15:
					return 5;

				case RaidLocationTypeId.ShipSkeleton:
					return 6;

				case RaidLocationTypeId.OilDerrick:
				case RaidLocationTypeId.AttackingLocation2:
				case RaidLocationTypeId.DefensiveLocation2:
				case RaidLocationTypeId.AttackingLocation19:
				case RaidLocationTypeId.DefensiveLocation19:
				{
					return 7;
				}

				case RaidLocationTypeId.SecretBunker:
					return 8;

				case RaidLocationTypeId.RefugeeCamp:
				case RaidLocationTypeId.AttackingLocation8:
				case RaidLocationTypeId.DefensiveLocation8:
				case RaidLocationTypeId.AttackingLocation16:
				case RaidLocationTypeId.DefensiveLocation16:
					return 9;

				case RaidLocationTypeId.Settlement:
				case RaidLocationTypeId.AttackingLocation9:
				case RaidLocationTypeId.DefensiveLocation9:
					return 10;

				case RaidLocationTypeId.Bunker:
				case RaidLocationTypeId.AttackingLocation12:
				case RaidLocationTypeId.DefensiveLocation12:
				case RaidLocationTypeId.AttackingLocation17:
				case RaidLocationTypeId.DefensiveLocation17:
					return 11;

				case RaidLocationTypeId.Dominion:
				case RaidLocationTypeId.AttackingLocation13:
				case RaidLocationTypeId.DefensiveLocation13:
					return 12;

				case RaidLocationTypeId.AttackingLocation7:
				case RaidLocationTypeId.DefensiveLocation7:
				case RaidLocationTypeId.AttackingLocation21:
				case RaidLocationTypeId.DefensiveLocation21:
				case RaidLocationTypeId.Defensive5:
					return 13;

				case RaidLocationTypeId.AttackingLocation20:
				case RaidLocationTypeId.DefensiveLocation20:
				case RaidLocationTypeId.Defensive6:
					return 14;

				case RaidLocationTypeId.AttackingLocation5:
				case RaidLocationTypeId.DefensiveLocation5:
				case RaidLocationTypeId.Defensive7:
					return 15;

				case RaidLocationTypeId.AttackingLocation11:
				case RaidLocationTypeId.DefensiveLocation11:
				case RaidLocationTypeId.AttackingLocation14:
				case RaidLocationTypeId.DefensiveLocation14:
				case RaidLocationTypeId.AttackingLocation23:
				case RaidLocationTypeId.DefensiveLocation23:
					return 16;

				case RaidLocationTypeId.AttackingLocation24:
				case RaidLocationTypeId.DefensiveLocation24:
					return 17;

				case RaidLocationTypeId.AttackingLocation18:
				case RaidLocationTypeId.DefensiveLocation18:
					return 18;

				case RaidLocationTypeId.AttackingLocation1:
				case RaidLocationTypeId.DefensiveLocation1:
				case RaidLocationTypeId.AttackingLocation22:
				case RaidLocationTypeId.DefensiveLocation22:
				{
					return 19;
				}

				case RaidLocationTypeId.AttackingLocation10:
				case RaidLocationTypeId.DefensiveLocation10:
	
				{
					return 20;
				}
				case RaidLocationTypeId.AttackingLocation4:
				case RaidLocationTypeId.DefensiveLocation4:
					return 21;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Destroyed takes priority over every other flag. Non-story locations get a name built
		/// from the numeric id, so an id whose value is 7 gives "raid_location_7". Story locations
		/// pick one of two tower names by isAttacking, which defaults to true.
		/// </summary>
		public static string GetRaidLocationSpriteName(this RaidLocationTypeId id, bool isDestroyed, bool isStoryMission = false, bool isAttacking = true)
		{
			if (isDestroyed)
				return "raid_location_destroyed";
			
			return !isStoryMission ? ("raid_location_" + (int) id)
				: isAttacking ? "Dark_tower" : "Light_tower";
		}

		#endregion Methods
	}

	#endregion Extensions
}
