/*
 * Drives a popup shown when another object of the same kind is already being built, researched,
 * destroyed or upgraded. Refresh picks its source from State in a fixed order (scene object, then
 * ability type, then alliance tech type), finds the item now in progress, and fills the title,
 * recommendation, worker and boost-price properties. It closes the popup when nothing qualifies.
 * RefreshOnNormalized looks that item up again, updates price and remaining time, and closes once
 * the work stops. Fields set by Refresh decide what OnBoostClick, OnBuyWorker and OnClosed do.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using UnityEngine;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;

namespace Assets.Mobile.ViewModel.Base.Popups
{
  public class ConstructionAvailabilityContext : PopupContextRefreshable<ConstructionAvailabilityContext.State>
  {
    public readonly BoolProperty IsBuilding = new BoolProperty();
    public readonly BoolProperty IsAllianceTechnology = new BoolProperty();
    public readonly BoolProperty WorkerBuyingAvailable = new BoolProperty();
    public readonly StringProperty LeftTime = new StringProperty();
    public readonly StringProperty Title = new StringProperty();
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty Recommendation = new StringProperty();
    public readonly StringProperty BoostText = new StringProperty();
    public readonly StringProperty BoostCost = new StringProperty();
    public readonly StringProperty WorkerPrice = new StringProperty();
    public readonly IntProperty FreeBoost = new IntProperty();
    public readonly BoolProperty DisabledWorkerExistance = new BoolProperty();
    public readonly BoolProperty BoostCostVisibility = new BoolProperty();

    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// The item actually in progress, which can differ from the object the popup was opened for;
    /// when set, RefreshOnNormalized takes the scene-object branch and the boost form uses it.
    /// </summary>
    private UserRef<SceneObject> _soInProgressRef;
    /// <summary>
    /// Assigned in RefreshForAbility even when no ability is found; OnBoostClick checks it before
    /// the scene-object ref when choosing a command.
    /// </summary>
    private UserRef<Ability> _abililityInProgressRef;
    /// <summary>
    /// Last price from the RefreshFor* methods; null leaves the boost button untouched and hides
    /// the cost.
    /// </summary>
    private Resources _boostCost;
    /// <summary>
    /// The object the popup was opened for, kept so OnClosed can read its kind.
    /// </summary>
    protected UserRef<SceneObject> _sceneObjectRef;
    private bool _isHasDisabledWorker;
    /// <summary>
    /// Null until Refresh runs for a scene object or ability; true when the user owns a black
    /// market time boost, which makes OnBoostClick open the boost form instead of buying.
    /// </summary>
    private bool? _hasBoughtAccelerationBoosts;
    private bool _isBuilding;
    /// <summary>
    /// Set by SetButtonInfo; a free boost never goes to the boost form.
    /// </summary>
    private bool _isFree;
    /// <summary>
    /// Chosen by RefreshWorkerType from the opened object's kind and handed to
    /// ConstructionWorkerHelper in OnBuyWorker.
    /// </summary>
    protected ConstructionWorkerHelper.WorkerTypes WorkerType;

    /// <summary>
    /// Popup input; Refresh uses the first of CurrentSceneObjectRef, AbilityType and
    /// AllianceCityTechnologyType that is set, and logs an error when none is.
    /// </summary>
    public class State
    {
      public Action ConstructionCallback;
      public UserRef<SceneObject> CurrentSceneObjectRef;
      public AbilityType AbilityType;
      public AllianceCityTechnologyType AllianceCityTechnologyType;
    }

    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.EnableOnNormalized();
    }

    /// <summary>
    /// Does nothing until a state exists. WorkerType is refreshed first; each RefreshFor* method
    /// may close the popup and return early.
    /// </summary>
    protected override void Refresh(UserReadGuard user)
    {
      if (CurrentState == null)
        return;

      RefreshWorkerType(user);

      if (!CurrentState.CurrentSceneObjectRef.IsNull)
      {
        RefreshForSceneObject(user);
      }
      else if (CurrentState.AbilityType != null)
      {
        RefreshForAbility(user);
      }
      else if (CurrentState.AllianceCityTechnologyType != null)
      {
        RefreshForAllianceCityTech(user);
      }
      else
      {
        Log.Error("UserRef for sceneObject/abilityRef wasn't set in BuildingConstructionPopup");
        return;
      }

      // For scene objects and abilities the cost is hidden when the user owns any black market
      // item with a positive boost duration, because OnBoostClick then opens the boost form. The
      // cast to int drops fractions, so a price of 0.5 gold counts as zero and also hides it.
      if (!CurrentState.CurrentSceneObjectRef.IsNull || CurrentState.AbilityType != null)
      {
        _hasBoughtAccelerationBoosts = user.BlackMarket.GetItemsCount(((id, box) =>
        {
          var itemType = StaticData.Current.BlackMarketData.GetType(id);
          return itemType != null && itemType.BoostData != null && itemType.BoostData.TimeSeconds > 0d;
        })) > 0;

        BoostCostVisibility.Set(!_hasBoughtAccelerationBoosts.Value && _boostCost != null && (int)_boostCost.GoldMoney != 0);
      }
      else
      {
        // Alliance technologies ignore owned boosts, so only a non-zero whole gold price shows the
        // cost.
        if (CurrentState.AllianceCityTechnologyType != null)
          BoostCostVisibility.Set(_boostCost != null && !((int)_boostCost.GoldMoney == 0));
      }

      // Runs the timer update at once so LeftTime and the boost button are filled straight after
      // Refresh.
      RefreshOnNormalized(user);
    }

    /// <summary>
    /// Only scene objects set a worker type; for abilities, alliance techs or any other kind of
    /// object WorkerType keeps its previous value.
    /// </summary>
    protected virtual void RefreshWorkerType(UserReadGuard user)
    {
      if (CurrentState.CurrentSceneObjectRef.IsNull)
        return;

      var sceneobject = CurrentState.CurrentSceneObjectRef.Get(user);

      if (sceneobject.IsBuilding)
        WorkerType = ConstructionWorkerHelper.WorkerTypes.BuildWorker;
      else if (sceneobject.IsTechnology)
        WorkerType = ConstructionWorkerHelper.WorkerTypes.ResearchWorker;
      else if (sceneobject.IsInventoryItem)
        WorkerType = ConstructionWorkerHelper.WorkerTypes.DestroyWorker;
    }

    /// <summary>
    /// Matches the researching alliance technology by type id and closes when none is researching
    /// or it has no remaining time. Worker fields are cleared because no worker can be bought here,
    /// and IsAllianceTechnology is set only once a price exists.
    /// </summary>
    private void RefreshForAllianceCityTech(UserReadGuard user)
    {
      AllianceCityTechnology tech = user.Alliance.City.Technology.ResearchingTechnologies
                                         .FirstOrDefault(technology => technology.TypeId == CurrentState.AllianceCityTechnologyType.Id);

      if (tech == null || !tech.ConstructionObjInfo.LeftTime.HasValue)
      {
        Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no ability of same group in progress");
        ClosePopup();
        return;
      }

      SetTitleText(tech);
      Recommendation.Set(Localizer.Instance.Localize("popups-buildingConstruction-boostCityTech"));
      _isBuilding = false;
      DisabledWorkerExistance.Set(false);
      WorkerPrice.Set(0);
      WorkerBuyingAvailable.Set(false);
      _boostCost = user.Shop.GetInstantAllianceTechPrice(tech);
      if (_boostCost == null)
        return;
      SetBoostButtonInfo(user, tech);
      IsAllianceTechnology.Set(true);
    }

    private void RefreshForAbility(UserReadGuard user)
    {
      // Takes the first ability in progress of any type; State.AbilityType only selects this
      // branch and is never compared.
      Ability ability = user.Dragon.Abilities.FirstOrDefault(ability1 => ability1.ConstructionInfo.IsInProgress);
      _abililityInProgressRef = new UserRef<Ability>(user, ability);
      if (ability == null || !ability.ConstructionInfo.LeftTime.HasValue)
      {
        Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no ability of same group in progress");
        ClosePopup();
        return;
      }

      SetTitleText(ability);
      Recommendation.Set(Localizer.Instance.Localize("popups-buildingConstruction-boostAbility"));
      _isBuilding = false;
      // Clearing the scene-object ref sends RefreshOnNormalized down the ability path.
      _soInProgressRef.Reset();
      DisabledWorkerExistance.Set(false);
      WorkerPrice.Set(0);
      WorkerBuyingAvailable.Set(false);
      _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.TypeId);
      if (_boostCost == null)
        return;
      SetBoostButtonInfo(user, ability);
    }

    /// <summary>
    /// Finds the object that blocks the opened one: the fastest researching technology, the
    /// building of the same group in progress, or the inventory item being powdered. Any other kind
    /// leaves soInProgress null and the popup closes.
    /// </summary>
    private void RefreshForSceneObject(UserReadGuard user)
    {
      _sceneObjectRef = CurrentState.CurrentSceneObjectRef;
      SceneObject currentSceneObject = _sceneObjectRef.Get(user);
      SceneObject soInProgress = null;

      if (currentSceneObject.IsTechnology)
      {
        soInProgress = user.Technologies.GetTheFastestResearchingTecnology();
      }
      else if (currentSceneObject.IsBuilding)
      {
        IsBuilding.Set(true);
        soInProgress = user.Sector.GetBuildingOfSameGroupInProgress(currentSceneObject.Type);
      }
      else if (currentSceneObject.IsInventoryItem)
      {
        soInProgress = user.Inventory.GetPowderingInventoryItem();
      }

      if (soInProgress == null || !soInProgress.ConstructionInfo.LeftTime.HasValue)
      {
        Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no sceneObject of same group in progress");
        ClosePopup();
        return;
      }

      _soInProgressRef = new UserRef<SceneObject>(user, soInProgress);
      // Taken from the blocking object, so OnBoostClick sends BuyBuildingBoostCmd for buildings
      // and BuyTechnologyBoostCmd for everything else, inventory items included.
      _isBuilding = soInProgress.IsBuilding;

      SetTitleText(soInProgress);

      WorkerInfo disabledWorker = GetDisabledWorker(user, currentSceneObject.Type);
      _isHasDisabledWorker = disabledWorker != null;
      DisabledWorkerExistance.Set(_isHasDisabledWorker);
      if (_isHasDisabledWorker)
      {
        // The worker's gold amount in invariant culture, or empty text when it has no price.
        WorkerPrice.Set(disabledWorker.Price != null
                          ? disabledWorker.Price.GoldMoney.ToString(CultureInfo.InvariantCulture)
                          : string.Empty);
      }
      // GetDisabledWorker already returns null for non-buildings, so this is true only for
      // buildings with a disabled worker.
      WorkerBuyingAvailable.Set(currentSceneObject.IsBuilding && _isHasDisabledWorker);
      SetRecommendationText(currentSceneObject, _isHasDisabledWorker);
      _boostCost = user.Shop.GetInstantObjectBoostPrice(soInProgress);
      if (_boostCost == null)
        return;
      SetBoostButtonInfo(user, soInProgress);
    }

    /// <summary>
    /// Looked up on each normalized refresh because the blocking item can finish and be replaced by
    /// another of the same group. The branch follows whichever ref Refresh stored; with neither,
    /// the alliance tech is searched again.
    /// </summary>
    protected override void RefreshOnNormalized(UserReadGuard user)
    {
      ConstructionObjInfo constructionInfo;
      var isBuilding = !_soInProgressRef.IsNull;
      if (isBuilding)
      {
        var soInProgress = _soInProgressRef.Get(user);
        var currentSceneObject = CurrentState.CurrentSceneObjectRef.Get(user);
        SetBoostButtonInfo(user, soInProgress);

        // Inventory items are not looked up again and keep the stored object.
        if (currentSceneObject.IsTechnology)
          soInProgress = user.Technologies.GetTheFastestResearchingTecnology();
        else if (currentSceneObject.IsBuilding)
          soInProgress = user.Sector.GetBuildingOfSameGroupInProgress(currentSceneObject.Type);
        
        if (soInProgress == null)
        {
          ClosePopup();
          return;
        }
        _soInProgressRef = new UserRef<SceneObject>(user, soInProgress);
        var newBoostCost = user.Shop.GetInstantObjectBoostPrice(soInProgress);
        // A null price keeps the previous _boostCost so OnBoostClick still has an amount.
        if (newBoostCost != null)
          _boostCost = newBoostCost;
        SetBoostButtonInfo(user, soInProgress);
        constructionInfo = soInProgress.ConstructionInfo;
      }
      else if (!_abililityInProgressRef.IsNull)
      {
        var abililityInProgress = _abililityInProgressRef.Get(user);
        if (abililityInProgress == null)
        {
          ClosePopup();
          return;
        }
        SetBoostButtonInfo(user, abililityInProgress);
        constructionInfo = abililityInProgress.ConstructionInfo;
      }
      else
      {
        // Nothing was resolved, so LeftTime is left unchanged.
        if (CurrentState.AllianceCityTechnologyType == null)
          return;
        var tech = user.Alliance.City.Technology.ResearchingTechnologies
                       .FirstOrDefault(technology => technology.TypeId == CurrentState.AllianceCityTechnologyType.Id);

        if (tech == null)
        {
          ClosePopup();
          return;
        }
        SetBoostButtonInfo(user, tech);
        constructionInfo = tech.ConstructionObjInfo;
      }

      // Closes as soon as the work is finished or gone, whatever LeftTime still holds.
      if (constructionInfo == null || !constructionInfo.IsInProgress)
      {
        ClosePopup();
        return;
      }

      // With no remaining time known, the last LeftTime text stays.
      if (constructionInfo.LeftTime == null)
        return;

      string leftTime = FormatHelper.GetDateTimeString((TimeSpan)constructionInfo.LeftTime,
                                                       DateFormatModes.ThreeValues);
      LeftTime.Set(leftTime);
    }

    private void SetBoostButtonInfo(UserReadGuard user, SceneObject so)
    {
      SetButtonInfo(user.Shop.GetInstantObjectBoostPrice(so));
    }

    private void SetBoostButtonInfo(UserReadGuard user, Ability ability)
    {
      SetButtonInfo(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.TypeId));
    }

    private void SetBoostButtonInfo(UserReadGuard user, AllianceCityTechnology tech)
    {
      SetButtonInfo(user.Shop.GetInstantAllianceTechPrice(tech));
    }

    /// <summary>
    /// A null price leaves every button property as it was. Gold at or below double.Epsilon counts
    /// as free: 0 gives FreeBoost 1 and the free-boost label, while 12.6 gives FreeBoost 0 and cost
    /// text "13" from F0 rounding.
    /// </summary>
    private void SetButtonInfo(Resources boostCost)
    {
      if (boostCost == null)
        return;

      _isFree = boostCost.GoldMoney <= double.Epsilon;
      FreeBoost.Set(Convert.ToInt32(_isFree));
      BoostCost.Set(boostCost.GoldMoney.ToString("F0"));
      BoostText.SetLocalizedValue(!_isFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
    }

    /// <summary>
    /// Only a building that is functional, or has no BuildingInfo, and whose type id is not 800 can
    /// offer a disabled worker; the lookup itself is the overridable GetWorkerInfo.
    /// </summary>
    private WorkerInfo GetDisabledWorker(UserReadGuard user, SceneObjectType sot)
    {
      if (!sot.IsBuilding || (sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional) || sot.Id == 800)
        return null;

      return GetWorkerInfo(user);
    }

    /// <summary>
    /// First worker in the Disabled state, or null when there is none.
    /// </summary>
    protected virtual WorkerInfo GetWorkerInfo(UserReadGuard user)
    {
      return user.Workers.Workers.FirstOrDefault(worker => worker.State == WorkerInfo.WorkerState.Disabled);
    }

    protected virtual void SetTitleText(SceneObject so)
    {
      var localization = string.Empty;

      if (so.IsBuilding)
      {
        // A built building shows the upgrade text unless it is level 1 with a local storage; a
        // built level-1 building with storage shows the construction text, a built level-2 one the
        // upgrade text. Objects that are neither building nor technology keep an empty key.
        localization = so.IsBuilt && (so.Level != 1 || so.BuildingInfo.LocalStorage == null)
                         ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade"
                         : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction";
      }
      else if (so.IsTechnology)
      {
        localization = so.Level != 0
                         ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade"
                         : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction";
      }

      Name.Set(so.Type.Name);
      Title.SetLocalizedValue(localization);
    }

    protected virtual void SetTitleText(Ability ability)
    {
      var localization = ability.ConstructionInfo.Level != 0
                           ? "popups-buildingConstruction-abilityUpgrade"
                           : "popups-buildingConstruction-abilityConstruction";

      Name.Set(ability.AbilityType.Name);
      Title.SetLocalizedValue(localization);
    }

    protected virtual void SetTitleText(AllianceCityTechnology tech)
    {
      var localization = tech.ConstructionObjInfo.Level != 0
                           ? "popups-buildingConstruction-allianceCityTechUpgrade"
                           : "popups-buildingConstruction-allianceCityTechConstruction";

      Name.Set(tech.Type.Name);
      Title.SetLocalizedValue(localization);
    }

    protected virtual void SetRecommendationText(SceneObject so, bool hasDisabledWorker)
    {
      var localization = string.Empty;
      if (so.IsBuilding)
      {
        localization = !hasDisabledWorker
                         ? "popups-buildingConstruction-accelerate"
                         : "popups-buildingConstruction-accelerateOrBuyWorker";
      }
      else if (so.IsTechnology)
      {
        localization = "popups-buildingConstruction-accelerateTechnology";
      }
      else if (so.IsInventoryItem)
      {
        localization = "popups-buildingConstruction-accelerateDestroyer";
      }

      Recommendation.Set(Localizer.Instance.Localize(localization));
    }

    public void OnClose()
    {
      ClosePopup();
    }

    /// <summary>
    /// Closes first, then buys and uses a worker of the WorkerType from the last refresh; the
    /// worker-shortage trigger is passed only when triggers are enabled.
    /// </summary>
    public virtual void OnBuyWorker()
    {
      ClosePopup();

      Action buyTrigger = Assets.Core.Model.AppModel.Settings.Features.TriggersEnabled
                            ? Assets.Core.Model.AppModel.Triggers.NotEnoughConstructionWorkers
                            : (Action) null;
      using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
        ConstructionWorkerHelper.BuyAndUseWorker(user, new ConstructionWorkerHelper.State(WorkerType, false, buyTrigger));
    }

    public void OnBoostClick()
    {
      // A paid boost while time boosts are owned opens the boost form instead of buying, with the
      // scene-object ref if set and otherwise the ability ref; alliance technologies never take
      // this path.
      if (!_isFree && _hasBoughtAccelerationBoosts != null && _hasBoughtAccelerationBoosts.Value && CurrentState.AllianceCityTechnologyType == null)
      {
        ClosePopup();
        AppViewModel.Forms.Open(FormType.BoostForm,
            !_soInProgressRef.IsNull
                ? new BoostContext.State(_soInProgressRef)
                : new BoostContext.State(_abililityInProgressRef));
        return;
      }

      // When the price can't be paid a missing-resources popup opens and this one closes without
      // sending a command.
      bool missingResources = MiniBankHelper.TryOpenMissingResourcesPopup(_boostCost, null, 0, mode: MissingResourcesMode.VariaResourcesInfo);
      if (missingResources)
      {
        ClosePopup();
        return;
      }

      BuyBoostCmd cmd;
      if (!_abililityInProgressRef.IsNull)
      {
        cmd = new BuyAbilityBoostCmd(_abililityInProgressRef);
      }
      else if (!_soInProgressRef.IsNull)
      {
        if (_isBuilding)
          cmd = new BuyBuildingBoostCmd(_soInProgressRef);
        else
          cmd = new BuyTechnologyBoostCmd(_soInProgressRef);
      }
      else
      {
        if (CurrentState.AllianceCityTechnologyType != null)
        {
          // Alliance technology boosts are sent by type id rather than through a ref.
          var boostTech = new BoostTechnologyUpgradeCmd(CurrentState.AllianceCityTechnologyType.Id);
          boostTech.BlockUi().IfStarting(startingCmd => ClosePopup()).Execute();
          return;
        }

        Log.Error("References are nulls");
        return;
      }
      // The UI is blocked while the command runs, and the popup closes once it starts.
      cmd.BlockUi().IfStarting(startingCmd => ClosePopup()).Execute();
    }

    /// <summary>
    /// Raises triggers only for popups opened on a scene object and only when triggers are enabled.
    /// The object's kind is copied inside the read scope and the triggers fire after that scope is
    /// disposed.
    /// </summary>
    public override void OnClosed()
    {
      base.OnClosed();

      if (_sceneObjectRef.IsNull || !AppModel.Settings.Features.TriggersEnabled)
        return;

      bool isBuilding;
      bool isTechnology;
      using (UserReadGuard user = AppModel.ReadUser())
      {
        SceneObject so = _sceneObjectRef.Get(user);
        isBuilding = so.IsBuilding;
        isTechnology = so.IsTechnology;
      }

      // The worker-shortage trigger fires only for a building that had a disabled worker to buy.
      if (isBuilding && _isHasDisabledWorker)
        AppModel.Triggers.NotEnoughConstructionWorkers();

      if (isTechnology)
        AppModel.Triggers.OtherTechIsInProgress();
    }
  }
}
