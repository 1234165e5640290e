/*
 * Static helpers for the troops sending form. They decide whether the form may open, using
 * robbery, map-placement and novice-protection checks. They choose what the form shows for a given
 * order and filter, merge and subtract troop-count dictionaries keyed by troop type id, show
 * follow-up dialogs when power or consumption limits are hit, and route navigation after a send.
 * State comes from the app model and view-model singletons, and each check opens its own dialog
 * and then either stops or continues through a callback. For robbery the chain is
 * CheckAndOpenRobbery, then OpenTroopsSending, then CheckAndWarnNewbie, whose action opens the
 * form.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Controls;


namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
	public static class TroopsSendingHelper
	{
		/// <summary>
		/// Technology type id used twice: to look up the user's technology when the consumption
		/// limit is hit, and to open that technology's info form.
		/// </summary>
		private const int MilitaryTechTypeId = 1099;

		/// <summary>
		/// Robbery, Occupation and Attack, grouped as attack orders.
		/// </summary>
		public static readonly TroopsOrderId[] AttackOrderType =
		{
			TroopsOrderId.Robbery, 
			TroopsOrderId.Occupation, 
			TroopsOrderId.Attack 
		};

		/// <summary>
		/// Filter categories that count as in-sector: all of this user's troops and all friendly
		/// troops.
		/// </summary>
		public static readonly TroopsFilterCategories[] InSectorCategoties =
		{
			TroopsFilterCategories.ThisUserAll,
			TroopsFilterCategories.AllFriendly
		};


		#region Check conditions when open TroopsSending form

		/// <summary>
		/// Full check process if it's ok open troops sending form.
		/// </summary>
		public static void CheckAndOpenRobbery(UserNote userNote, TroopsSendingContext.State state)
		{
			// The user guard is scoped to a using block so it is released before any dialog opens.
			var hasRobberies = false;
			using (var user = AppModel.ReadUserOrUseCurrent())
				hasRobberies = user.Units.RobberyCounter > 0;

			// Neither failed check blocks the robbery: each shows a warning whose Ok button still
			// leads to OpenTroopsSending, and only Cancel drops the request.
			if (!hasRobberies)
			{
				OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-robberiesCountZero"), userNote, state);
				return;
			}
			bool canRob;
			// This check takes an edit guard rather than the read guard used for the counter
			// above.
			using (var user = AppModel.EditUser())
				canRob = user.Units.CanRobResources(userNote.Id);

			if (!canRob)
			{
				OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-resourceLimitReached"), userNote, state);
				return;
			}

			OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
		}

		/// <summary>
		/// Shared Ok/Cancel prompt for both robbery warnings; Ok continues with a Robbery order and
		/// the same note and state, and any other result does nothing.
		/// </summary>
		private static void OpenDialog(string message, UserNote userNote, TroopsSendingContext.State state)
		{
			AppViewModel.Dialogs.OpenMessageBox(message,
					DialogResult.Ok | DialogResult.Cancel, true, res =>
					{
						if (res == DialogResult.Ok)
							OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
					});
		}

		/// <summary>
		/// Two gates must pass before the form opens: the user must have a map position
		/// (IfUserOnMap shows its own message otherwise), then CheckAndWarnNewbie decides whether
		/// to run the opening callback.
		/// </summary>
		private static void OpenTroopsSending(TroopsOrderId orderId, UserNote userNote, TroopsSendingContext.State state)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
				if (!IfUserOnMap(user))
					return;

			CheckAndWarnNewbie(userNote, orderId, () => { AppViewModel.Forms.Open(FormType.TroopsSendingForm, state); });
		}

		/// <summary>
		/// Show msg when attack or robbery skilled user with enemy
		/// </summary>
		public static void CheckAndWarnNewbie(UserNote note, TroopsOrderId orderId, System.Action action)
		{
			// A null note returns without invoking the action, so callers that rely on the
			// callback, such as OpenTroopsSending, open nothing.
			if (note == null)
				return;
			// True for every order except Intelligence, Robbery and Occupation; such orders skip
			// the confirmation branch below.
			var isAggressionOrderStarted = orderId != TroopsOrderId.Intelligence &&
				orderId != TroopsOrderId.Robbery &&
				orderId != TroopsOrderId.Occupation;

			bool isOurUserNewbie;
			bool isHisUserNoobie;
			bool isIncomingEnemy;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// The flag holds the negation of the user's own novice-protection check; the
				// decision below uses it exactly as computed here.
				isOurUserNewbie = !user.Experience.IsUserUnderNoviceProtection();
				isHisUserNoobie = AppModel.UserNotes.IsUserUnderNoviceProtection(note);
				isIncomingEnemy = user.KnownUsers != null && user.KnownUsers.IsIncomingEnemy(note.Id);
			}

			// If any flag is set, the action runs directly unless the exact combination below
			// holds. Only when all four flags are false does the Yes/No confirmation appear.
			if (isOurUserNewbie || isHisUserNoobie || isIncomingEnemy || isAggressionOrderStarted)
			{
				// The one blocking case: both novice flags true, no incoming enemy, and a
				// non-aggression order. It shows an error popup and never invokes the action.
				if (isOurUserNewbie && isHisUserNoobie && !isIncomingEnemy && !isAggressionOrderStarted)
					AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup,
							new ErrorPopupContextState
								{
									Message = Localizer.Instance.Localize("Generic_UserIsUnderElderProtection"),
									Buttons = ErrorDialogResult.Ok
								});
				else
					action.Invoke();
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("popups-attakingOnSkilledUserPopup-attakingOnSkilledUser"),
						DialogResult.Yes | DialogResult.No, true, result =>
						{
							// Only Yes runs the action; No or any other result leaves the form
							// closed.
							if (result == DialogResult.Yes)
								action.Invoke();
						});
			}
		}
		#endregion


		/// <summary>
		/// The label follows GetShowCapacityFlag: resource capacity for the robbery case, otherwise
		/// troop amount. GetCapabilityValue below uses the same flag, so the label and the number
		/// always match.
		/// </summary>
		public static string GetCapabilityText(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
		{
			return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId) ? Localizer.Instance.Localize("forms-troopsSending-resourceCapacity") :
				Localizer.Instance.Localize("forms-troopsSending-troopsAmount");
		}

		public static double GetCapabilityValue(UserReadGuard user, TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId, Troops troops)
		{
			// Capacity sums over every troop kind (TroopsKindId.All) for the given user; the other
			// branch is the plain head count.
			return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId) ? TroopsParametersHelper.GetTotalResCapacity(user, troops, TroopsKindId.All) :
				TroopsParametersHelper.GetTotalTroopsAmount(troops);
		}

		public static bool GetShowCapacityFlag(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
		{
			// True only for a Robbery order against a user or location map object whose target id
			// is positive; a zero or negative id falls back to troop amount.
			return orderId == TroopsOrderId.Robbery && mapObjectTypeId == MapObjectTypeId.UserOrLocation && targetId > 0;
		}

		public static bool CheckTroopsSelection(TroopsPayload troopsPayload, Troops bunkerTroops)
		{
			// Selection is valid if either source has a positive total, so bunker troops alone are
			// enough. A payload with entries that sum to zero counts as empty.
			if ((troopsPayload != null && troopsPayload.Troops != null
				&& TroopsParametersHelper.GetTotalTroopsAmount(troopsPayload.Troops) > 0)
				|| (bunkerTroops != null && TroopsParametersHelper.GetTotalTroopsAmount(bunkerTroops) > 0)
			)
				return true;

			// On failure the user is told to choose troops, and false lets the caller abort
			// sending.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-chooseTroops"), DialogResult.Ok, true);
			return false;
		}

		private static bool CheckIfNoTroopsWereSelected(TroopsPayload troopsPayloads)
		{
			// Counts entries, not amounts: a payload whose dictionary holds only zero counts is
			// not treated as empty here.
			return troopsPayloads == null || troopsPayloads.Troops == null || troopsPayloads.Troops.CountByType.Count == 0;
		}

		#region Additional Validations on sending

		public static void OnPowerLimitWasReached(UserReadGuard user)
		{
			// The bunker's upgrade validation picks both the message text and the dialog shape: an
			// upgradable bunker gets Yes/Cancel with a custom button label, otherwise a plain Ok
			// box.
			var isBunkerValidationUpgrade = user.Sector.ValidateBunkerUpgrade();
			var message = Localizer.Instance.Localize(isBunkerValidationUpgrade ? 
				"forms-troopsSendingForm-sendToBunker-troopsPowerValidation" : "forms-troopsSendingForm-sendToBunker-troopsPowerValidation-maxBunkerLevel");
			var buttonName = Localizer.Instance.Localize("forms-troopsSending-alertButton-upgradeBunker");

			if (isBunkerValidationUpgrade)
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Yes | DialogResult.Cancel, true, res =>
				{
					// A Cancel result opens the bunker form on its building info tab; Yes closes
					// the dialog with no further action.
					if(res == DialogResult.Cancel)
						AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
						{
							TabToOpen = BunkerContext.Tab.BuildingInfo
						});
				}, buttonName);
			else
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
		}

		public static void OnConsumptionLimitWasReached(UserReadGuard user)
		{
			// Getting military tech type object, and check if level of this technology is max.
			var currentMilitaryTech = user.Technologies[MilitaryTechTypeId];
			// A missing technology is handled the same way as one already at max level: a plain
			// message with nothing to upgrade.
			if (currentMilitaryTech == null || currentMilitaryTech.Level == currentMilitaryTech.MaxLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded"), DialogResult.Ok, true);
				return;
			}

			// Tech has not reached its maximum level, open military tech info with upgrade buttom
			var messageText = string.Format(Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded-upgradeMilitaryTech", currentMilitaryTech.Type.Name), currentMilitaryTech.Type.Name);
			var buttonName = Localizer.Instance.Localize("forms-troopsSending-alertButton-upgradeTechnology");
			// As in OnPowerLimitWasReached, Cancel opens the follow-up form, here the technology
			// info form for MilitaryTechTypeId with false as its second argument.
			AppViewModel.Dialogs.OpenMessageBox(messageText, DialogResult.Yes | DialogResult.Cancel, true, res =>
			{
				if (res == DialogResult.Cancel)
					AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(MilitaryTechTypeId, false));
			}, buttonName);
		}
		#endregion

		#region Additional properties for Controls

		//Control for parameters hooks
		public static bool GetDirectionType(TroopsFilterCategories filter)
		{
			// Returns true for every filter except the seven listed, which cover troops already
			// away from the user's own sector: in another sector, in the bunker, in an emitter, in
			// an alliance city, or ally units.
			return filter != TroopsFilterCategories.ThisUserInOtherSector && filter != TroopsFilterCategories.ThisUserInBunker && 
				filter != TroopsFilterCategories.AllyUnit && filter != TroopsFilterCategories.AllyUnitInEmitter && filter != TroopsFilterCategories.AllUnitsInEmitter &&
				filter != TroopsFilterCategories.AllUnitsInAllianceCity && filter != TroopsFilterCategories.AllyUnitInAllianceCity;
		}

		// Bunker controls
		public static bool IsBunkerFunctionality(TroopsOrderId orderId, TroopsFilterCategories filter)
		{
			// Either the order itself or the filter can switch the form into bunker mode, so a
			// non-bunker order viewed under the bunker filter still counts.
			return orderId == TroopsOrderId.Bunker || filter == TroopsFilterCategories.ThisUserInBunker;
		}

		/// <summary>
		/// It should not be shown for:
		///	- Bunker functionality
		///	- Return troops
		///	- It should be shown only ifilter is ThisUserAll
		/// </summary>
		public static bool AreBunkerTroopsNecessaryToShow(TroopsFilterCategories filter, TroopsOrderId troopsOrderId)
		{
			// The default filter value is treated like ThisUserAll, so a state with no filter
			// chosen still shows bunker troops.
			return (filter == default(TroopsFilterCategories) || filter == TroopsFilterCategories.ThisUserAll)
				&& troopsOrderId != TroopsOrderId.Bunker && troopsOrderId != TroopsOrderId.Return;
		}

		#endregion

		#region Methods to merge dictionaries

		/// <summary>
		/// Get spare counts of all troops that are not entirely selected.
		/// </summary>
		/// <param name="markedAsBunker">To get troops only marked as a bunker passed true, else false; null takes all</param>
		public static Dictionary<int, long> GetUnselectedTroops(IEnumerable<TroopItemContext> troops, bool? markedAsBunker = null)
		{
			// Null input gives null, not an empty dictionary, so callers must check before
			// merging.
			if (troops == null)
				return null;

			var selectedTroopsDict = new Dictionary<int, long>();
			foreach (var troop in troops)
			{
				// CheckBunkerMark applies the optional bunker filter. Items that are entirely
				// selected are skipped, since they have nothing spare.
				if (troop.CheckBunkerMark(markedAsBunker) && !troop.SelectableTroop.EntirelySelected)
				{
					// Several items can share a troop type id, so spares are summed per id.
					// Example: two items with id 5 and spare counts 3 and 4 give {5: 7}.
					if (selectedTroopsDict.ContainsKey(troop.Id))
						selectedTroopsDict[troop.Id] += troop.SelectableTroop.SpareCountForSelection;
					else
						selectedTroopsDict.Add(troop.Id, troop.SelectableTroop.SpareCountForSelection);
				}
			}

			return selectedTroopsDict;
		}

		/// <summary>
		/// Get selected continuous support group.
		/// </summary>
		/// <returns>Dictionary containing troops ids with counts </returns>
		public static Dictionary<int, long> GetSelectedSupportGroup(IEnumerable<TroopItemContext> allRegularTroops, IDictionary<int, long> existantSupportGroupTroops, TroopsUsageType troopsUsageType)
		{
			// A null on either side gives null.
			if (allRegularTroops == null || existantSupportGroupTroops == null)
				return null;

			var selectedTroopsDict = new Dictionary<int, long>();
			foreach (var troop in allRegularTroops)
			{
				// Only troop types already present in the existing support group are considered;
				// the existing counts themselves are not used, only the keys.
				if (!existantSupportGroupTroops.ContainsKey(troop.Id))
					continue;
				// With the default usage type, items with zero selected are still added, so ids
				// may appear with value 0. Any other usage type skips them.
				if (troopsUsageType != default(TroopsUsageType) && troop.SelectableTroop.SelectedQuantity == 0)
					continue;
				
				if (selectedTroopsDict.ContainsKey(troop.Id))
					selectedTroopsDict[troop.Id] += troop.SelectableTroop.SelectedQuantity;
				else
					selectedTroopsDict.Add(troop.Id, troop.SelectableTroop.SelectedQuantity);
			}

			return selectedTroopsDict;
		}

		/// <summary>
		/// Method gets two dictionaries, gets integer of these dictionaries and make substraction on values and make rest.
		/// </summary>
		public static void MergeDictionary(Dictionary<int, long> selected,
			Dictionary<int, long> existing,
			out Dictionary<int, long> res,
			out Dictionary<int, long> substruction)
		{
			// Both outputs are always new dictionaries, empty when nothing was selected.
			res = new Dictionary<int, long>();
			substruction = new Dictionary<int, long>();
			if (selected == null)
				return;

			// Each selected count is split into the part covered by existing and the surplus.
			// Example: selected {1: 10, 2: 4}, existing {1: 6} gives res {1: 6} and substruction
			// {1: 4, 2: 4}. A key missing from existing goes wholly to substruction.
			foreach (var item in selected)
			{
				var itemValue = 0L;
				long existingItemValue;
				// existing is only read here, once selected is non-null, so it must be non-null
				// whenever selected is.
				if (existing.ContainsKey(item.Key))
				{
					existingItemValue = existing[item.Key];
					itemValue = item.Value <= existingItemValue ? item.Value : existingItemValue;
					res.Add(item.Key, itemValue);
				}
				var remaining = item.Value - itemValue;
				if(remaining > 0)
					substruction.Add(item.Key, remaining);
			}
		}

		public static Troops UpdateSelectedTroops(Troops selectedTroops, Dictionary<int, long> additionalSelected)
		{
			// The previous counts are fed into a fresh Troops, and the result is what gets edited
			// and returned.
			var prevTroops = selectedTroops != null ? selectedTroops.CountByType : new Dictionary<int, long>();
			var troops = new Troops().AddTroopsSequence(prevTroops);
			if (additionalSelected == null)
				return troops;

			foreach (var item in additionalSelected)
			{
				// Existing keys are overwritten with the additional value rather than summed.
				// Example: previous {1: 5} with additional {1: 2} gives {1: 2}.
				if (troops.CountByType.ContainsKey(item.Key))
					troops.CountByType[item.Key] = item.Value;
				else
					troops.AddTroops(item.Key, item.Value);
			}

			// Removes every entry at zero or below, including ones the overwrite above set to 0.
			troops.CountByType = troops.CountByType.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);

			return troops;
		}

		/// <summary>
		/// Summ of two dictionaries. Any length
		/// </summary>
		public static Dictionary<int, long> AddTwoDictionaries(Dictionary<int, long> first, Dictionary<int, long> second)
		{
			// Starts from a copy of first, which must not be null because the Dictionary copy
			// constructor throws on null. A null second returns that copy unchanged.
			var res = new Dictionary<int,long>(first);
			
			if (second == null)
				return res;

			foreach (var item in second)
			{
				// Values for shared keys are summed and other keys are added as they are. Example:
				// {1: 2, 3: 1} + {1: 4, 5: 2} gives {1: 6, 3: 1, 5: 2}.
				if (res.ContainsKey(item.Key))
					res[item.Key] += item.Value;
				else
					res.Add(item.Key, item.Value);
			}

			return res;
		}

		/// <summary>
		/// Substract two dictionaries.
		/// If in current exists troopType and the result is &lt;= 0 - do NOT place it in res dictionary. It means that it's full selected.
		/// </summary>
		public static Dictionary<int, long> SubstractDictionaries(Dictionary<int, long> basic, Dictionary<int, long> current)
		{
			var res = new Dictionary<int, long>();
			// Keys found only in current are ignored. Example: basic {1: 5, 2: 3} minus current
			// {1: 5, 2: 1, 7: 2} gives {2: 2}.
			foreach (var basicItem in basic)
			{
				if (!current.ContainsKey(basicItem.Key))
				{
					res.Add(basicItem.Key, basicItem.Value);
					continue;
				}

				var difference = basicItem.Value - current[basicItem.Key];
				// if result is less or equal null, it means that this troop type was completely selected.
				if (difference > 0)
					res.Add(basicItem.Key, difference);


			}
			return res;
		}

		#endregion

		public static void OnUnitSuccesfullySend(bool isBunkerFunctionality, long ownerId,
												UserRef<SceneObject> commandCenterRef,
												bool fromGlobalMap, TroopsOrderId orderId)
		{
			// The level is read once, under a short-lived guard, before any navigation.
			int level;
			using (var user = AppModel.ReadUserOrUseCurrent())
				level = user.Experience.Level;

			// Navigation branches are tried in priority order and at most one runs: global-map
			// sends just close the form, bunker sends go back to the previous form, low-level
			// users are sent to the map unless returning troops, and otherwise the command center
			// opens if a reference exists.
			if (fromGlobalMap)
				AppViewModel.Forms.Close();
			else if (isBunkerFunctionality)
				AppViewModel.Forms.OpenPrevious();
			else if (AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit != null && level < AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit.Value && 
				orderId != TroopsOrderId.Return)
			{
				// Resets the map mode before opening the map so the map opens in its normal state.
				AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Set(BaseGlobalMapContext.GlobalMapStates.Normal);
				AppViewModel<MainSceneManager>.Impl.OpenMap();

				AppViewModel.Forms.Close();
			}
			else if (!commandCenterRef.IsNull)
			{
				// Own troops open the moving-units tab; troops owned by someone else open the
				// units-at-front tab.
				var tabMode = ownerId == AppModel.UserId ? CommandCenterContext.Tab.MovingUnits : CommandCenterContext.Tab.UnitsAtFront;
				AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(tabMode));
			}
			// Runs after whichever branch above ran, so a bunker map view is always reset to
			// normal and the map reopened.
			if (AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.BunkerMap)
			{
				// Return to previous map mode and open map
				AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Set(BaseGlobalMapContext.GlobalMapStates.Normal);
				AppViewModel<MainSceneManager>.Impl.OpenMap();
			}
		}

		#region Dynamic Mines

		/// <summary>
		/// Gets the harvest count. If we can't get count, will return 0.
		/// </summary>
		public static int GetHarvestCount(UserReadGuard user, DynamicMineInfo mineInfo)
		{
			// Allowed harvests are the user's bonus plus the global occupied-mine limit, minus
			// mines already targeted by occupation. Example: 2 + 3 - 4 = 1; with 6 targets the -1
			// is clamped to 0.
			var harvestCount = user.Experience.GetAdditionalOccupiedLocationsBonus() + AppModel.Settings.Features.DynamicMines.GetOccupiedMinesLimit() -
				user.Units.GetOccupationMineTargetsCount(mineInfo.Id, true);
			return harvestCount >= 0 ? harvestCount : 0;
		}
		#endregion

		public static Troops GetTroops(Dictionary<int, long> troopsCountByType)
		{
			var troops = new Troops();
			// The given dictionary is set as CountByType without further processing.
			troops.CountByType = troopsCountByType;
			return troops;
		}

		/// <summary>
		/// Filtering dictionary with troops amount, leaving only wanted TroopsKindId.
		/// </summary>
		public static Dictionary<int, long> GetTroopsByKindId(Dictionary<int, long> troops, TroopsKindId kindId = TroopsKindId.All, bool unselect = false)
		{
			if (troops == null)
				return null;

			var ret = new Dictionary<int, long>();
			foreach (var troop in troops)
			{
				// Ids with no static object type are dropped from the result.
				var type = StaticData.GetObjectType(troop.Key);
				if (type == null)
					continue;

				// With unselect true, matching ids are kept with a count of 0, which gives the
				// same key set with nothing selected.
				if (kindId == TroopsKindId.All || type.TroopsInfo.KindId == kindId)
					ret.Add(troop.Key, !unselect ? troop.Value : 0);
			}
			return ret;
		}

		/// <summary>
		/// For attack order we always show all troop list.
		/// </summary>
		public static TroopsSendingContext.FormStates GetFormState(TroopsSendingContext.FormStates formState, TroopsOrderId orderId)
		{
			// Any non-default form state survives only for Occupation orders; every other order is
			// reset to the default state.
			return formState == default(TroopsSendingContext.FormStates) || orderId == TroopsOrderId.Occupation ? formState : default(TroopsSendingContext.FormStates);
		}

		public static TroopsPayload GetGeneralSelectedTroopspayload(TroopsPayload troopsPayload, Troops troops)
		{
			if (troopsPayload == null)
				troopsPayload = new TroopsPayload();

			if (troops == null)
				return troopsPayload;

			// The sum goes into a new Troops built from the payload's troops, and a new payload is
			// returned that copies its order and slot id.
			var resTroops = new Troops(troopsPayload.Troops);
			resTroops.AddTroops(troops);

			return new TroopsPayload
					{
						Order = troopsPayload.Order,
						SlotId = troopsPayload.SlotId,
						Troops = resTroops
					};
		}

		public static TroopsOwnerType GetOwnerTypeId(long? ownerId)
		{
			// A missing owner id, or one equal to the current user's id, means Own; anything else
			// is Foreign.
			return !ownerId.HasValue || (ownerId == AppModel.UserId && ownerId.HasValue) ? TroopsOwnerType.Own : TroopsOwnerType.Foreign;
		}

		public static TroopsKindId[] GetTroopsKindIds(TroopsSendingContext.FormStates formState, TroopsOrderId orderId, bool IsDynamicMine,
			bool isNeadDefForFirstState = false)
		{
			switch (formState)
			{
				case TroopsSendingContext.FormStates.FirstState:
					// isNeadDefForFirstState also changes the second state's result below. In the
					// first state without it, the single kind returned is the enum default.
					return isNeadDefForFirstState ? new[] { TroopsKindId.Attacking, TroopsKindId.Defensive } : new[] { default(TroopsKindId) };
				case TroopsSendingContext.FormStates.SecondState:
					return isNeadDefForFirstState ? new[] { TroopsKindId.All } : new[] { TroopsKindId.Defensive, TroopsKindId.Recon };
				default:
					// For the default state, a reinforcement to a dynamic mine is limited to
					// defensive and recon troops, intelligence to recon, and all other orders to
					// every kind.
					if (IsDynamicMine && orderId == TroopsOrderId.Reinforcement)
						return new[] {TroopsKindId.Defensive, TroopsKindId.Recon};

					return orderId == TroopsOrderId.Intelligence ? new[] { TroopsKindId.Recon } : new[] { TroopsKindId.All };
			}
		}

		public static string GetHelperText(TroopsSendingContext.FormStates formState)
		{
			switch (formState)
			{
				case TroopsSendingContext.FormStates.FirstState:
					return Localizer.Instance.Localize("controls-wizardPopup-troopsSending-dynamicMine-attack");
				case TroopsSendingContext.FormStates.SecondState:
					return Localizer.Instance.Localize("controls-wizardPopup-troopsSending-dynamicMine-deffence");
				default:
					// States other than the two wizard steps show no helper text.
					return string.Empty;
			}
		}

		public static TroopsInfoHeaderContext.Params GetHeaderParams(TroopsSendingContext.State state, System.Action loadLocations)
		{
			return new TroopsInfoHeaderContext.Params
				{
					TroopsData = new TroopsFilterHelper.FilterSettings
						{
							TargetId = state.Filter.CategoryFilter == TroopsFilterCategories.AllyUnit ? state.FilterSettings.OwnerId : state.FilterSettings.TargetId,
							OwnerId = state.FilterSettings.OwnerId,
							MapObjTypeId = state.FilterSettings.MapObjTypeId,
							UnitId = state.FilterSettings.UnitId
						},
					OrderId = state.OrderId,
					LoadLocations = loadLocations
				};
		}

		public static void GetDynamicMineParameters(UserReadGuard user, DynamicMineInfo mineInfo, out double speed, out double resCount, out ResourceTypeId typeId)
		{
			// Defaults used when nothing more specific is found: money, speed 1, no resources.
			typeId = ResourceTypeId.Money;
			speed = 1;
			resCount = 0;

			if (!mineInfo.IsDynamicMine)
				return;

			// Data comes from the location object when a reference exists, otherwise from the
			// location note; with neither, the defaults remain.
			if (!mineInfo.LocationRef.IsNull)
			{
				var mine = mineInfo.LocationRef.Get(user);

				speed = mine.GameData.MineData.DynamicMineData.MiningSpeed;
				resCount = mine.GameData.MineData.DynamicMineData.Resources;
				typeId = mine.GameData.MineData.ResourceTypeId ?? ResourceTypeId.Money;
			}
			else if (mineInfo.DynamicLocationNote != null)
			{
				// The note is looked up again by the mine id rather than taken from
				// DynamicLocationNote; a missing note keeps the defaults.
				var note = AppModel.LocationNotes[mineInfo.Id];
				if (note == null)
					return;
				speed = user.Technologies.GetDynamicMineMiningSpeed(note);
				resCount = note.MineInfo.Resources ?? 0;
				typeId = note.MineInfo.ResourceTypeId ?? ResourceTypeId.Money;
			}
		}

		public static bool ValidateDynamicMineHarvestAmount(UserReadGuard user, DynamicMineInfo mineInfo)
		{
			// GetHarvestCount clamps at zero, so 0 here means no harvest capacity is left, either
			// exactly used up or exceeded.
			if (GetHarvestCount(user, mineInfo) == 0)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-dynamicMine-sendingError"), DialogResult.Ok, true);
				return false;
			}
			return true;
		}

		public static bool IfUserOnMap(UserReadGuard user)
		{
			// A null map position means the user is not placed on the map; a message is shown and
			// false lets the caller stop.
			if (user.MapPos != null) return true;

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("message_userIsNotPlacedOnMap"), DialogResult.Ok, true);
			return false;
		}
	}

}
