/*
 * Drives the form where the player picks troops from their sector, and optionally their bunker,
 * and sends them to a map target. Refresh reads the form State (filter, settings, order, mine
 * info), works out the form step and consumption-limit flag, fills the child contexts, and then
 * SetTroopsInfo builds the troop lists and hands them to Selection. Selection's callbacks, chiefly
 * RefreshParameters, write the current choice back into State. OnClickSendTroops runs a chain of
 * checks on that choice, may move a dynamic-mine send from its first step to its second by
 * reopening the form, and ends in ShieldCheckAndSendTroops, which runs protection alerts before
 * SendTroops issues the command. The _isSendingInProgress and _unitSuccessfullySent flags stop
 * refreshes and repeated sends until the command has finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;
using ShieldHelper = Assets.Mobile.ViewModel.Base.Helpers.ShieldHelper;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	/// <summary>
	/// Subclasses change behaviour through the virtual members: selection orders, kind filters,
	/// button text and the first/second step handling.
	/// </summary>
	public class TroopsSendingContext : FormContext<TroopsSendingContext.State>
	{
		/// <summary>
		/// Shared input and output of the form: Filter, FilterSettings and OrderId say what to
		/// show, and the two Selected fields hold the current choice written by RefreshParameters
		/// and read by OnClickSendTroops. The same instance is passed to Forms.Open when the form
		/// switches steps, so both form instances work on one object.
		/// </summary>
		public class State
		{
			public TroopsFilterHelper.FilterSettings FilterSettings;
			public TroopsFilterHelper.Filter Filter;
			public TroopsOrderId OrderId;

			public TroopsPayload SelectedSectorTroopsPayload;
			public Troops SelectedBunkerTroops;
			public bool FromGlobalMap;
			public DynamicMineInfo MineInfo = new DynamicMineInfo();
		}

		/// <summary>
		/// Usual is a single-step send; FirstState and SecondState are the two steps of a
		/// dynamic-mine send, stored in MineInfo.FormState and mirrored in _formState.
		/// </summary>
		public enum FormStates
		{
			Usual,
			FirstState,
			SecondState
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Filled on every refresh; BunkerTroopsInfo is only filled when bunker troops are shown.
		/// </summary>
		public readonly TroopsContext SectorTroopsInfo = new TroopsContext();
		public readonly TroopsContext BunkerTroopsInfo = new TroopsContext();

		/// <summary>
		/// Sector items followed by bunker items; RefreshParameters reads it to find the troops
		/// left unselected.
		/// </summary>
		public readonly Collection<TroopItemContext> TroopsList = new Collection<TroopItemContext>();

		public readonly TroopsInfoHeaderContext Header = new TroopsInfoHeaderContext();
		public readonly TroopsSelectionContext Selection = new TroopsSelectionContext();
		public readonly TroopsBattlePrametersContext BattlesParameters = new TroopsBattlePrametersContext();
		public readonly TroopsSendingBonusContext Bonus = new TroopsSendingBonusContext();
		public readonly TroopsSendingProgressContext Progress = new TroopsSendingProgressContext();
		public readonly TroopsSendingDynamicMineContext DynamicMineInfo = new TroopsSendingDynamicMineContext();

		/// <summary>
		/// Also decides in RefreshParameters whether the selected bunker troops are kept in State
		/// or dropped to null.
		/// </summary>
		public readonly BoolProperty BunkerTroopsVisibility = new BoolProperty();

		/// <summary>
		/// Set after a successful send and cleared again in OnEnabled.
		/// </summary>
		public readonly BoolProperty LockSendButton = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		public readonly BoolProperty TroopsAutoSelection = new BoolProperty();

		/// <summary>
		/// Enum values cast to int so the view can bind them.
		/// </summary>
		public readonly IntProperty TroopsOrderIdIndex = new IntProperty();
		public readonly IntProperty TroopsCategoryIndex = new IntProperty();
		public readonly IntProperty FormState = new IntProperty();

		public readonly StringProperty ButtonText = new StringProperty();

		/// <summary>
		/// Computed in Refresh from the target id and passed to UnitSendCmd.
		/// </summary>
		private MapPos _targetMapPos;
		/// <summary>
		/// First CommandCenter building of the user's sector, captured in Initialize and passed on
		/// after a successful send.
		/// </summary>
		private UserRef<SceneObject> _commandCenterRef;
		/// <summary>
		/// During Refresh this is first set from TroopsSendingHelper.GetFormState and used for the
		/// bonus, consumption and auto-selection values, then replaced by MineInfo.FormState for
		/// the rest of that refresh.
		/// </summary>
		protected FormStates _formState;

		/// <summary>
		/// Set when SendTroops starts and cleared by OnFinishedSendTroopsActions; while set,
		/// Refresh does nothing and a further click only shows the blocked waiting view.
		/// </summary>
		private bool _isSendingInProgress;
		/// <summary>
		/// Once set by OnOkSendTroopsActions, refreshes and clicks are ignored until OnEnabled
		/// resets it.
		/// </summary>
		private bool _unitSuccessfullySent;
		/// <summary>
		/// True for bunker functionality; it skips the consumption check and is passed to the
		/// battle parameters, the selection and the success handler.
		/// </summary>
		private bool _ignoreConsumptionLimit;

		/// <summary>
		/// Passed to Selection as IsOptimalSquadRequired.
		/// </summary>
		virtual protected bool IsOptimalSquadRequired
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Passed to BattlesParameters on each refresh.
		/// </summary>
		virtual protected bool IsKindSeparationNeeded {
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Used by GetTropsSelectionOrder for every order except Reinforcement, Intelligence and
		/// Bunker; a new array is built on each read.
		/// </summary>
		virtual protected TroopsKindId[] AttackingTroopsSelectionOrder
		{
			get
			{
				return new[]
				{
					TroopsKindId.Attacking,
					TroopsKindId.Defensive,
					TroopsKindId.Recon
				};
			}
		}

		virtual protected TroopsKindId[] DefensiveTroopsSelectionOrder
		{
			get { return new[] { TroopsKindId.Defensive, TroopsKindId.Attacking, TroopsKindId.Recon }; }
		}

		/// <summary>
		/// Needs a State before anything else runs, so a form opened without one throws here.
		/// </summary>
		protected override void Initialize(UserReadGuard user)
		{
			if (this.CurrentState == null)
				throw new System.InvalidOperationException("Cannot initialize TroopsSending, wrong state.");

			var city = user.Sector.GetBuildingsByType(SceneObjectTypeId.CommandCenter).FirstOrDefault();
			_commandCenterRef = new UserRef<SceneObject>(user, city);
		}

		/// <summary>
		/// Unit, troop and effect changes are the events the form enables; each of them can change
		/// which troops are available or limited.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			this.Subscriber.Enable(user.Units.OnUnitAdded);
			this.Subscriber.Enable(user.Units.OnUnitRemoved);
			this.Subscriber.Enable(user.Units.OnUnitStateChanged);
			this.Subscriber.Enable(user.Troops.OnTroopsChanged);
			this.Subscriber.Enable(user.Effect.OnEffectsChanged);
		}

		/// <summary>
		/// Reset on each enable so a reopened form can send again after an earlier success.
		/// </summary>
		protected override void OnEnabled()
		{
			this._unitSuccessfullySent = false;
			this.LockSendButton.Set(false);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Skipping here keeps the lists and selection from being rebuilt under a send that is
			// running or already done.
			if (this._unitSuccessfullySent || this._isSendingInProgress)
				return;

			var filter = this.CurrentState.Filter;
			var filterSettings = this.CurrentState.FilterSettings;

			// Target and owner ids are needed by every step below, so the form stays as it is when
			// either is missing.
			if (!filterSettings.TargetId.HasValue || !filterSettings.OwnerId.HasValue)
			{
				Log.Error("TroopsSendingContext: Required data missing");
				return;
			}

			_formState = TroopsSendingHelper.GetFormState(this.CurrentState.MineInfo.FormState, this.CurrentState.OrderId);
			_ignoreConsumptionLimit = TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, filter.CategoryFilter);
			_targetMapPos = TroopsInfoHelper.GetMapPos(user, filterSettings.MapObjTypeId, filterSettings.TargetId.Value);

			this.Header.Set(user, TroopsSendingHelper.GetHeaderParams(this.CurrentState, LoadLocations));
			this.BattlesParameters.Set(CurrentState.OrderId, filterSettings.MapObjTypeId, filterSettings.TargetId.Value,
				_ignoreConsumptionLimit, IsKindSeparationNeeded);
			this.Bonus.Set(_formState, CurrentState.OrderId);
			this.DynamicMineInfo.Set(user, this.CurrentState.MineInfo, this.CurrentState.OrderId,
				filterSettings.OwnerId.Value);

			this.BunkerTroopsVisibility.Set(
				TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(filter.CategoryFilter, CurrentState.OrderId));
			this.TroopsCategoryIndex.Set((int)filter.CategoryFilter);
			// Auto-selection is on only in the Usual step and only up to the configured level,
			// inclusive: with a range of 5, level 5 gets it and level 6 does not.
			this.TroopsAutoSelection.Set((user.Experience.Level <= StaticData.Current.UserLevelData.AutoSelectUnitsLevelRange) && _formState == FormStates.Usual);
			this.TroopsOrderIdIndex.Set((int) this.CurrentState.OrderId);
			// Assigns _formState and publishes it in the same expression.
			this.FormState.Set((int)(_formState = this.CurrentState.MineInfo.FormState));

			this.TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetOrderIdTitle(this.CurrentState.OrderId));

			this.HelpText.Set(TroopsSendingHelper.GetHelperText(_formState));
			// GetDirectionType yields the forward flag that picks send or return text for the
			// Usual step.
			this.ButtonText.SetLocalizedValue(GetSendButtonText(
				TroopsSendingHelper.GetDirectionType(filter.CategoryFilter), _formState));

			SetTroopsInfo(user);
		}

		/// <summary>
		/// Returns localization keys; the second step always reads as a send, and the first step
		/// has its own text.
		/// </summary>
		virtual protected string GetSendButtonText(bool forward, FormStates state)
		{
			switch (state)
			{
				case FormStates.SecondState:
					return "forms-common-buttonSendTroops";
				case FormStates.FirstState:
					return "forms-troopsSending-firstState-buttonText";
				default:
					return forward ? "forms-common-buttonSendTroops" : "forms-common-buttonReturnTroops";
			}
		}

		/// <summary>
		/// False when the static type is unknown or has no troops info; TroopsKindId.All in the
		/// list accepts any troop kind.
		/// </summary>
		private static bool ValidateTroopsByKindId(int troopKindId, IEnumerable<TroopsKindId> kindIdTypes)
		{
			var sot = StaticData.GetObjectType(troopKindId);

			if (sot == null || sot.TroopsInfo == null)
				return false;

			return kindIdTypes.Any(idType => idType == TroopsKindId.All || idType == sot.TroopsInfo.KindId);
		}

		/// <summary>
		/// Hands the helper a continuation that runs the shield check and send, so that path can
		/// proceed from inside the helper; a false result makes OnClickSendTroops stop.
		/// </summary>
		virtual protected bool ValidateDefenseTroopsForAttack(
			UserReadGuard user,
			TroopsPayload sectorTroopsPayload,
			Troops bunkerTroops,
			int targetId,
			EffectTypeId currentUserShield)
		{
			var order = sectorTroopsPayload.Order;

			return TroopsKindIdFiltersHelper.CheckDefenceSelectionForAttack(
				user,
				sectorTroopsPayload,
				bunkerTroops,
				() => ShieldCheckAndSendTroops(currentUserShield, sectorTroopsPayload, bunkerTroops, targetId, order, (int)AppModel.UserId));
		}

		/// <summary>
		/// Removes the troops saved in mineInfo from the available counts; the dictionaries are
		/// passed by ref because the subtraction returns new ones.
		/// </summary>
		virtual protected void SaveFirstStateTroopsSelection(DynamicMineInfo mineInfo, ref Dictionary<int, long> sectorTroops, ref Dictionary<int, long> bunkerTroops)
		{
			if (mineInfo == null)
				return;

			if (mineInfo.SelectedSectorTroopsPayload != null && mineInfo.SelectedSectorTroopsPayload.Troops != null)
				sectorTroops = TroopsSendingHelper.SubstractDictionaries(sectorTroops, mineInfo.SelectedSectorTroopsPayload.Troops.CountByType);
			if (mineInfo.SelectedBunkerTroops != null)
				bunkerTroops = TroopsSendingHelper.SubstractDictionaries(bunkerTroops, mineInfo.SelectedBunkerTroops.CountByType);
		}

		/// <summary>
		/// Only acts in FirstState: State takes the selection already saved in mineInfo, mineInfo
		/// saves the current selection, the step becomes SecondState and the form is reopened with
		/// the same State. Returning true ends the click without sending.
		/// </summary>
		virtual protected bool TrySetSecondFormState(DynamicMineInfo mineInfo, TroopsPayload sectorTroopsPayload, Troops bunkerTroops)
		{
			if (mineInfo == null || mineInfo.FormState != FormStates.FirstState)
				return false;

			this.CurrentState.SelectedBunkerTroops = mineInfo.SelectedBunkerTroops;
			this.CurrentState.SelectedSectorTroopsPayload = mineInfo.SelectedSectorTroopsPayload;
			mineInfo.SaveTroops(sectorTroopsPayload, bunkerTroops);
			mineInfo.FormState = FormStates.SecondState;

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, this.CurrentState);

			return true;
		}

		/// <summary>
		/// In the second step, troops already chosen in the first step are subtracted so they
		/// cannot be picked twice.
		/// </summary>
		virtual protected void FilterSecondStateTroops(DynamicMineInfo mineInfo, ref Dictionary<int, long> sectorTroops, ref Dictionary<int, long> bunkerTroops)
		{
			if (mineInfo == null || _formState != FormStates.SecondState)
				return;

			if (mineInfo.SelectedSectorTroopsPayload != null && mineInfo.SelectedSectorTroopsPayload.Troops != null)
				sectorTroops = TroopsSendingHelper.SubstractDictionaries(sectorTroops, mineInfo.SelectedSectorTroopsPayload.Troops.CountByType);
			if (mineInfo.SelectedBunkerTroops != null)
				bunkerTroops = TroopsSendingHelper.SubstractDictionaries(bunkerTroops, mineInfo.SelectedBunkerTroops.CountByType);
		}


		/// <summary>
		/// Accepts every selection here; subclasses can override it to reject or adjust one.
		/// </summary>
		virtual protected bool ValidateFirstStateSelection(DynamicMineInfo mineInfo, ref TroopsPayload sectorTroopsPayload, ref Troops bunkerTroops)
		{
			return true;
		}

		/// <summary>
		/// Only the second step runs the dynamic-mine validation; other steps pass.
		/// </summary>
		virtual protected bool ValidateSecondStateSelection(DynamicMineInfo mineInfo, ref TroopsPayload sectorTroopsPayload, ref Troops bunkerTroops)
		{
			return mineInfo.FormState != FormStates.SecondState ? true :
				ValidateDynamicMineSelection(mineInfo, ref sectorTroopsPayload, ref bunkerTroops);
		}

		/// <summary>
		/// Stops with a message when capacity is below 1, then on the harvest-amount check, and
		/// finally merges the first-step troops into the payloads passed by ref.
		/// </summary>
		protected bool ValidateDynamicMineSelection(DynamicMineInfo mineInfo, ref TroopsPayload sectorTroopsPayload, ref Troops bunkerTroops)
		{
			if (this.BattlesParameters.Capacity < 1)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-troopsSending-lowCapacity"),
					DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return false;
			}
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.ValidateDynamicMineHarvestAmount(user, mineInfo))
					return false;
			}

			return TryUpdateSelectionForMine(ref sectorTroopsPayload, ref bunkerTroops, mineInfo);
		}

		/// <summary>
		/// Builds sector and bunker troop counts filtered by category and kind, feeds them to the
		/// troop contexts and then configures Selection with callbacks that report changes back
		/// into this form.
		/// </summary>
		virtual protected void SetTroopsInfo(UserReadGuard user)
		{
			var kindIdTypes = GetTroopsKindIds();
			var sectorTroops = TroopsFilterHelper
				.GetFilteredTroops(user, this.CurrentState.Filter.CategoryFilter, this.CurrentState.FilterSettings)
				.Where(troop => ValidateTroopsByKindId(troop.Key, kindIdTypes))
				.ToDictionary(troop => troop.Key, troop => troop.Value);
			// Null when bunker troops are hidden; that null skips BunkerTroopsInfo below and
			// reaches Selection as AllbunkerTroops.
			var bunkerTroops = TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(this.CurrentState.Filter.CategoryFilter, this.CurrentState.OrderId)
				? TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker, new TroopsFilterHelper.FilterSettings())
					.Where(troop => ValidateTroopsByKindId(troop.Key, kindIdTypes))
					.ToDictionary(troop => troop.Key, troop => troop.Value)
				: null;

			// Runs before the contexts are set so they only see troops still free in the second
			// step.
			FilterSecondStateTroops(this.CurrentState.MineInfo, ref sectorTroops, ref bunkerTroops);

			this.SectorTroopsInfo.Set(
				user,
				sectorTroops,
				new TroopsContext.Params {
					KindIdTypes = kindIdTypes,
					FilterCategory = this.CurrentState.Filter.CategoryFilter,
					OwnerType = TroopsSendingHelper.GetOwnerTypeId(this.CurrentState.FilterSettings.OwnerId),
					UsageType = TroopsUsageType.Selectable,
					OnChangeCountAction = this.Selection.UpdateSelection,
					TroopsLocationType = TroopsLocationType.Sector,
					OrderId = this.CurrentState.OrderId
				});
			// Replaces the whole list; bunker items are appended after it.
			this.TroopsList.Set(this.SectorTroopsInfo.TroopsList);

			if (bunkerTroops != null)
			{
				this.BunkerTroopsInfo.Set(
					user,
					bunkerTroops,
					new TroopsContext.Params {
						KindIdTypes = kindIdTypes,
						FilterCategory = TroopsFilterCategories.ThisUserInBunker,
						UsageType = TroopsUsageType.Selectable,
						OnChangeCountAction = this.Selection.UpdateSelection,
						TroopsLocationType = TroopsLocationType.Bunker,
						OrderId = this.CurrentState.OrderId
					});
				this.TroopsList.AddRange(this.BunkerTroopsInfo.TroopsList);
			}

			// Selection calls back through OnManualSelection, OnParametersRefreshRequired and
			// OnStrategyCountChanged, which route to the sector or bunker context and to
			// RefreshParameters.
			this.Selection.Set(
				user,
				new TroopsSelectionContext.Params {
					AllSectorTroops = sectorTroops,
					AllbunkerTroops = bunkerTroops,
					IgnoreConsumptionLimit = _ignoreConsumptionLimit,
					IsOptimalSquadRequired = IsOptimalSquadRequired,
					RequireAutoSelection = (user.Experience.Level <= StaticData.Current.UserLevelData.AutoSelectUnitsLevelRange) && _formState == FormStates.Usual,
					State = CurrentState,
					Filters = GetFilters(this.CurrentState.OrderId, _formState, this.CurrentState.MineInfo.IsDynamicMine),
					SelectionOrder = GetTropsSelectionOrder(this.CurrentState.OrderId),
					OnManualSelection = SelectCustomTroops,
					OnParametersRefreshRequired = RefreshParameters,
					OnStrategyCountChanged = RefreshSupportGroups
				});
		}

		/// <summary>
		/// FirstState gives a one-element array holding the enum's zero value; without a step
		/// match, Intelligence allows only Recon, a dynamic-mine Reinforcement allows Defensive,
		/// Recon and All, and anything else allows every enum value.
		/// </summary>
		virtual protected TroopsKindId[] GetFilters(TroopsOrderId orderId, FormStates state, bool isDynamicMine)
		{
			switch (state)
			{
				case FormStates.FirstState:
					return new TroopsKindId[1];
				case FormStates.SecondState:
					return new[] { TroopsKindId.Defensive, TroopsKindId.Recon, TroopsKindId.All };
			}

			if (orderId == TroopsOrderId.Intelligence)
				return new [] { TroopsKindId.Recon };
			if (orderId == TroopsOrderId.Reinforcement && isDynamicMine)
				return new[] { TroopsKindId.Defensive, TroopsKindId.Recon, TroopsKindId.All };

			return (TroopsKindId[])System.Enum.GetValues(typeof(TroopsKindId));
		}

		/// <summary>
		/// Reinforcement uses the defensive order, Intelligence only Recon, Bunker takes All, and
		/// other orders use the attacking order.
		/// </summary>
		virtual protected TroopsKindId[] GetTropsSelectionOrder(TroopsOrderId orderId)
		{
			switch (orderId)
			{
				case TroopsOrderId.Reinforcement:
					return DefensiveTroopsSelectionOrder;
				case TroopsOrderId.Intelligence:
					return new[] { TroopsKindId.Recon };
				case TroopsOrderId.Bunker:
					return new [] { TroopsKindId.All };
				default:
					return AttackingTroopsSelectionOrder;
			}
		}

		virtual protected TroopsKindId[] GetTroopsKindIds()
		{
			return TroopsSendingHelper.GetTroopsKindIds(_formState, this.CurrentState.OrderId, this.CurrentState.MineInfo.IsDynamicMine, false);
		}

		/// <summary>
		/// Applies a troop count chosen by Selection to the bunker or sector list, as the flag
		/// says.
		/// </summary>
		private void SelectCustomTroops(Dictionary<int, long> troopsCount, bool isBunker)
		{
			if (isBunker)
				this.BunkerTroopsInfo.SelectCustomTroops(troopsCount);
			else
				this.SectorTroopsInfo.SelectCustomTroops(troopsCount);
		}

		/// <summary>
		/// Forwards strategy support groups to the bunker or sector list, as the flag says.
		/// </summary>
		private void RefreshSupportGroups(UserReadGuard user, Dictionary<int, Dictionary<int, long>> strategySupportGroups, bool isBunker)
		{
			if (isBunker)
				this.BunkerTroopsInfo.RefreshSupportGroups(user, strategySupportGroups);
			else
				this.SectorTroopsInfo.RefreshSupportGroups(user, strategySupportGroups);
		}

		/// <summary>
		/// Called by Selection when the choice changes; it builds the battle parameters from the
		/// combined sector and bunker payload, updates progress and stores the choice in State,
		/// which is what OnClickSendTroops later sends.
		/// </summary>
		private void RefreshParameters(UserReadGuard user, TroopsPayload selectedTroopsPayload, Troops selectedBunkeTroops, double selectedConsumption)
		{
			if (this.CurrentState == null) return;

			double miningSpeed, resourceCount;
			ResourceTypeId resourceType;

			TroopsSendingHelper.GetDynamicMineParameters(user, this.CurrentState.MineInfo, out miningSpeed, out resourceCount, out resourceType);

			var generalSelectedTroopspayload = TroopsSendingHelper.GetGeneralSelectedTroopspayload(selectedTroopsPayload, selectedBunkeTroops);

			var battlesParams = new TroopsBattlePrametersContext.Params {
				GeneralTroopsPayload = generalSelectedTroopspayload,
				LoadLocations = LoadLocations,

				SelectedTroopsConsumption = selectedConsumption,
				ConsumptionLimit = user.Units.GetTroopsLimitConsumption((int)this.CurrentState.FilterSettings.TargetId.Value),

				SelectedTroopsPower = generalSelectedTroopspayload != null ? user.Troops.GetTroopsPower(generalSelectedTroopspayload.Troops) : 0,
				PowerLimit = TroopsHelper.GetMaxAvailableHideTroopsPower(user),

				IsDinamicMineAttack = _formState != FormStates.Usual,

				MiningSpeed = miningSpeed,
				ResourceCount = resourceCount,
				ResourceType = resourceType,

				FilterCategory = this.CurrentState.Filter.CategoryFilter,
			};

			// Progress gets the troops not yet selected from TroopsList.
			this.Progress.Set(user, this.CurrentState.MineInfo.LocationRef, TroopsSendingHelper.GetUnselectedTroops(TroopsList, null));
			this.BattlesParameters.RefreshParameters(user, battlesParams);

			this.CurrentState.SelectedSectorTroopsPayload = selectedTroopsPayload;
			this.CurrentState.SelectedBunkerTroops = !this.BunkerTroopsVisibility ? null : selectedBunkeTroops;
		}

		/// <summary>
		/// Passed as a callback to the header and battle parameters; on success the form is marked
		/// dirty so it refreshes with the loaded locations.
		/// </summary>
		private void LoadLocations()
		{
			var loadLocationsCmd = new GetLocationsCmd();

			loadLocationsCmd
				.IfStarting(cmd => this.IsLoading.Set(true))
				.IfOk(cmd =>
				{
					this.IsLoading.Set(false);
					this.MarkAsDirty();
				}).Execute();
		}

		/// <summary>
		/// Sets the in-progress flag before its checks; Return orders with a tower slot use
		/// ReturnUnitFromTowerSlotCmd, and all other orders use UnitSendCmd.
		/// </summary>
		private void SendTroops(TroopsPayload troopsPayload, Troops bunkerTroops)
		{
			if (_unitSuccessfullySent)
				return;

			_isSendingInProgress = true;

			if (troopsPayload == null)
				return;

			if (!CurrentState.FilterSettings.TargetId.HasValue || !CurrentState.FilterSettings.OwnerId.HasValue)
			{
				Log.Error("TroopsSendingContext: Required data missing");
				return;
			}

			var targetId = CurrentState.FilterSettings.TargetId.Value;
			var ownerId = CurrentState.FilterSettings.OwnerId.Value;
			var slotId = CurrentState.FilterSettings.TowerUnitSlotId;
			// The order comes from the selected payload, not from State.OrderId.
			var orderId = CurrentState.SelectedSectorTroopsPayload.Order;
			var targetType = CurrentState.FilterSettings.MapObjTypeId;

			if (orderId == TroopsOrderId.Return && slotId.HasValue)
			{
				// The tower command takes the absolute value of the target id.
				new ReturnUnitFromTowerSlotCmd(System.Math.Abs(targetId), slotId.Value, troopsPayload)
					.IfOk(cmd => OnOkSendTroopsActions())
					.IfFinished(cmd => OnFinishedSendTroopsActions())
					.Execute();
				return;
			}
			// An empty bunker selection is sent as null.
			if (bunkerTroops != null && bunkerTroops.IsEmpty)
				bunkerTroops = null;
			// On error the form goes back to the previous form through ShowPreviousForm.
			new UnitSendCmd(ownerId, targetId, null, troopsPayload, targetType, bunkerTroops, _targetMapPos)
				.IfOk(cmd => OnOkSendTroopsActions())
				.IfFinished(cmd => OnFinishedSendTroopsActions())
				.IfError(cmd => ShowPreviousForm())
				.Execute();
		}

		/// <summary>
		/// In the second step the first-step form sits below this one, so it is removed before
		/// returning.
		/// </summary>
		private void ShowPreviousForm()
		{
			if (_formState == FormStates.SecondState)
				AppViewModel.Forms.RemovePrevious();
			AppViewModel.Forms.OpenPrevious();
		}

		/// <summary>
		/// Locks the button, drops the saved choice and lets the helper handle what follows a send,
		/// using the owner id, command center and origin flag.
		/// </summary>
		private void OnOkSendTroopsActions()
		{
			this._unitSuccessfullySent = true;
			this.LockSendButton.Set(true);
			ClearSavedTroopsSelection();

			TroopsSendingHelper.OnUnitSuccesfullySend(this._ignoreConsumptionLimit, this.CurrentState.FilterSettings.OwnerId.Value, this._commandCenterRef, this.CurrentState.FromGlobalMap, this.CurrentState.OrderId);
		}

		private void ClearSavedTroopsSelection()
		{
			this.CurrentState.SelectedBunkerTroops = null;
			this.CurrentState.SelectedSectorTroopsPayload = null;
		}

		/// <summary>
		/// Clears the in-progress flag and the saved choice, and unblocks the waiting view that a
		/// repeated click may have blocked.
		/// </summary>
		private void OnFinishedSendTroopsActions()
		{
			this._isSendingInProgress = false;
			this.ClearSavedTroopsSelection();
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
		}

		/// <summary>
		/// Adds the first-step troops saved in mineInfo into the current choice; the sector
		/// payload's troops change in place, and a new bunker Troops is created when there was
		/// none. Returns false only for a null sector payload.
		/// </summary>
		public static bool TryUpdateSelectionForMine(ref TroopsPayload sectorTroopsPayload, ref Troops bunkerTroops, DynamicMineInfo mineInfo) 
		{
			if (sectorTroopsPayload == null)
				return false;

			if (mineInfo.SelectedSectorTroopsPayload != null && mineInfo.SelectedSectorTroopsPayload.Troops != null)
				sectorTroopsPayload.Troops.AddTroops(mineInfo.SelectedSectorTroopsPayload.Troops);

			if (mineInfo.SelectedBunkerTroops != null && mineInfo.SelectedBunkerTroops.CountByType.Count > 0)
			{
				if (bunkerTroops != null)
				{
					bunkerTroops.AddTroops(mineInfo.SelectedBunkerTroops);
				}
				else
				{
					bunkerTroops = new Troops(mineInfo.SelectedBunkerTroops);
				}
			}
			
			return true;
		}

		/// <summary>
		/// Never exceeded when the limit is ignored; otherwise, when the limit is reached, the
		/// helper reports it and true stops the send.
		/// </summary>
		private bool IsTroopsConsumptionExceed(UserReadGuard user, int targetId, TroopsPayload sectorTroopsPayload, Troops bunkerTroops = null)
		{
			if (this._ignoreConsumptionLimit)
				return false;

			if (!user.Units.TroopsLimitIsReached(user, targetId, sectorTroopsPayload, bunkerTroops))
				return false;

			TroopsSendingHelper.OnConsumptionLimitWasReached(user);
			return true;
		}

		/// <summary>
		/// Runs the checks in order (activity, target, selection, map presence, in-progress, target
		/// placement, bunker power, selection, consumption), then the step switch and attack
		/// checks, then the step validations, and finally the shield alerts and send. Any failed
		/// check returns without sending.
		/// </summary>
		public void OnClickSendTroops()
		{
			if (!AppModel.IsActive || CurrentState == null || this._unitSuccessfullySent)
				return;
			if (!CurrentState.FilterSettings.TargetId.HasValue)
			{
				Debug.Log("TroopsSendingContext: TargetId is NULL");
				return;
			}

			if (CurrentState.SelectedSectorTroopsPayload == null)
			{
				Debug.Log("TroopsSendingContext: SectorTroopsPayload in NULL");
				return;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
					return;
			}

			// A second click during a send only blocks the waiting view.
			if (_isSendingInProgress)
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
				return;
			}

			var targetId = (int)CurrentState.FilterSettings.TargetId.Value;
			var sectorTroopsPayload = CurrentState.SelectedSectorTroopsPayload;
			var bunkerTroops = CurrentState.SelectedBunkerTroops;
			var mineInfo = CurrentState.MineInfo;

			// For a user or location target with a positive id, a note without a map position
			// means the target cannot be reached.
			if (CurrentState.FilterSettings.MapObjTypeId == MapObjectTypeId.UserOrLocation && targetId > 0)
			{
				UserNote note;

				if ((note = AppModel.UserNotes[targetId]) != null && note.MapPos == null)
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("common-alerts-TargetIsNotPlacedOnMap"),
						DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
					return;
				}
			}

			EffectTypeId currentUserShield;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				currentUserShield = ShieldHelper.GetActiveShield(user);
			}

			// Bunker orders must keep the selected power within the user's limit.
			if (CurrentState.OrderId == TroopsOrderId.Bunker && sectorTroopsPayload != null)
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					if (!TroopsHelper.ValidateTroopsPowerLimit(user, sectorTroopsPayload.Troops))
					{
						TroopsSendingHelper.OnPowerLimitWasReached(user);
						return;
					}
				}
			}

			if (!TroopsSendingHelper.CheckTroopsSelection(sectorTroopsPayload, bunkerTroops))
				return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (IsTroopsConsumptionExceed(user, targetId, sectorTroopsPayload, bunkerTroops))
					return;
			}

			// The first step ends here, after the common checks, by reopening the form in the
			// second step.
			if (TrySetSecondFormState(mineInfo, sectorTroopsPayload, bunkerTroops))
				return;

			// Attack checks are skipped in the second step; the defence check, which itself leads
			// to sending, runs only in the Usual step.
			if (TroopsSendingHelper.AttackOrderType.Contains(CurrentState.OrderId) && _formState != FormStates.SecondState)
			{
				if (!TroopsKindIdFiltersHelper.CheckReconSelectionForAttack(sectorTroopsPayload, bunkerTroops))
					return;

				if (_formState == FormStates.Usual)
				{
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						if (!ValidateDefenseTroopsForAttack(user, sectorTroopsPayload, bunkerTroops, targetId, currentUserShield))
							return;
					}
				}
			}

			if (!ValidateFirstStateSelection(mineInfo, ref sectorTroopsPayload, ref bunkerTroops))
				return;

			if (!ValidateSecondStateSelection(mineInfo, ref sectorTroopsPayload, ref bunkerTroops))
				return;

			// The order passed is the payload's own Order.
			ShieldCheckAndSendTroops(currentUserShield, sectorTroopsPayload, bunkerTroops, targetId, sectorTroopsPayload.Order, (int)AppModel.UserId);
		}

		/// <summary>
		/// Builds an alert sequence that finishes with SendTroops: two checks concern the sender's
		/// own protection, and two concern the target's protection, which are skipped when the
		/// target id equals the sender's id. Raid locations are passed to the first aggression
		/// check.
		/// </summary>
		private void ShieldCheckAndSendTroops(EffectTypeId userShield, TroopsPayload troopsPayload, Troops bunkerTroops, int targetId, TroopsOrderId order, int userId)
		{
			var isRaidLocation = this.CurrentState.FilterSettings.MapObjTypeId == MapObjectTypeId.RaidLocation;

			var alertSequence = new AlertSequence(
				() => SendTroops(troopsPayload, bunkerTroops),
				new[]
				{
					new AlertSequence.AlertCheck
					{
						AlertMessage = "controls-alertPopup-canLosefullProtection",
						CheckIsShowAlert = () => userShield == EffectTypeId.UserFullProtection && ShieldHelper.IsAggressiveOrder(order, isRaidLocation)
					},
					new AlertSequence.AlertCheck
					{
						AlertMessage = "controls-alertPopup-canLosefullProtection",
						CheckIsShowAlert = () => userShield == EffectTypeId.UserProtectionIntelligence && order == TroopsOrderId.Intelligence
					},
					new AlertSequence.AlertCheck
					{
						AlertMessage = "controls-alertPopup-targetUnderFullProtection",
						CheckIsShowAlert = () => userId != targetId && ShieldHelper.IsUnderShield(targetId, EffectTypeId.UserFullProtection) && (ShieldHelper.IsAggressiveOrder(order) || order == TroopsOrderId.Intelligence)
					},
					new AlertSequence.AlertCheck
					{
						AlertMessage = "controls-alertPopup-targetUnderIntelligenceProtection",
						CheckIsShowAlert = () => userId != targetId && order == TroopsOrderId.Intelligence && ShieldHelper.IsUnderShield(targetId, EffectTypeId.UserProtectionIntelligence)
					}
				}
			);
			alertSequence.StartProcess();
		}

		/// <summary>
		/// In the second step, Back restores the first-step selection into State, saves the
		/// second-step choice into MineInfo, removes the first-step form, opens a new first-step
		/// form and then removes this one. When the user is not on the map it returns after the
		/// first removal.
		/// </summary>
		public override void OnBackClick()
		{
			if (_formState == FormStates.SecondState)
			{
				this.CurrentState.MineInfo.FormState = FormStates.FirstState;

				var payload = CurrentState.SelectedSectorTroopsPayload;
				var bunker = CurrentState.SelectedBunkerTroops;
				CurrentState.SelectedSectorTroopsPayload = this.CurrentState.MineInfo.SelectedSectorTroopsPayload;
				CurrentState.SelectedBunkerTroops = this.CurrentState.MineInfo.SelectedBunkerTroops;

				this.CurrentState.MineInfo.SaveTroops(payload, bunker);
				AppViewModel.Forms.RemovePrevious();

				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					if (!TroopsSendingHelper.IfUserOnMap(user))
						return;
				}

				AppViewModel.Forms.Open(FormType.TroopsSendingForm, CurrentState);
				AppViewModel.Forms.RemovePrevious();
				return;
			}

			base.OnBackClick();
		}
	}
}
