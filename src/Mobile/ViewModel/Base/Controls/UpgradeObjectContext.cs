/*
 * Drives the bindable state of an upgrade or construct control for one scene object, and runs the
 * shop commands behind its buttons. The context works in one of two modes. In upgrade mode it
 * holds a reference to an existing object. In construct mode it holds a type and a slot, and
 * Subscribe turns these into the buying object for that type. On each refresh, RefreshState first
 * derives `_state` from the object, then RefreshFull, RefreshSimple and RefreshAnimation read that
 * state to set the properties. The click handlers check availability and price under a short read
 * of the user, then pass the command to MiniBankHelper or run it directly. When a building
 * purchase starts, the context switches itself back into upgrade mode.
 */
using System;
using System.Linq;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class UpgradeObjectContext : RefreshableContext
    {
        /// <summary>
        /// Logger for this class, used to record changes of `_state`.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised from CallBuyCmd once a BuyBuildingCmd reaches its starting stage, with the scene
        /// object taken from the request.
        /// </summary>
        public event Action<UserReadGuard, SceneObject> OnSceneObjectConstructionStarted;

        /// <summary>
        /// Caches of the last full refresh, read later by the click handlers. They keep whatever
        /// value was last computed until RefreshFull runs again.
        /// </summary>
        private bool _isBroken;
        private bool _isBuilding;
        /// <summary>
        /// Current state from RefreshState. It decides which buttons RefreshFull shows and whether
        /// RefreshSimple does anything.
        /// </summary>
        private State _state;
        /// <summary>
        /// Object being upgraded. In construct mode it stays empty until Subscribe fills it with
        /// the buying object for `_typeToBuild`.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef;
        private SceneObjectType _typeToBuild;
        /// <summary>
        /// Slot chosen for a new building. CallBuyCmd clears it once the buy command succeeds.
        /// </summary>
        private int? _slotId;
        /// <summary>
        /// True when the next level has a non-zero construction time. Only then does the progress
        /// bar make sense.
        /// </summary>
        private bool _notImmidiateConstruction;
        /// <summary>
        /// InProgress value seen at the last progress push. RefreshAnimation compares against it so
        /// that it updates progress values only on a change.
        /// </summary>
        private bool _wereInProgress;
        private bool _isBoostProcessInProgress;
        /// <summary>
        /// Price of an instant boost, computed by RefreshSimple. OnBoostClick reuses it when
        /// ForceBoost is set.
        /// </summary>
        private Resources _boostCost;
        /// <summary>
        /// Robot being replaced by `_typeToBuild`. When it is set, the action becomes a replacement
        /// rather than a plain build.
        /// </summary>
        private UserRef<SceneObject> _currentRobotRef;
        /// <summary>
        /// True only in construct mode with no robot to replace. It stops the periodic refresh, and
        /// it sends the click handlers to the buy path.
        /// </summary>
        private bool _isConstructGoing;
        private bool _isHelpInProgress;

        /// <summary>
        /// Bindable properties that the view reads. Each is written only through Set or
        /// SetLocalizedValue in the refresh methods below.
        /// </summary>
        public readonly BoolProperty ProgressVisibility = new BoolProperty();
        public readonly BoolProperty UpgradeControllVisibility = new BoolProperty();
        public readonly BoolProperty CancelVisibility = new BoolProperty();
        public readonly BoolProperty BoostVisability = new BoolProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly IntProperty BoostType = new IntProperty();
        public readonly FloatProperty WorkProgress = new FloatProperty();
        public readonly FloatProperty ConstructionLeftSeconds = new FloatProperty();
        public readonly StringProperty ActionButtonText = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly StringProperty DurationText = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty IsUpgradable = new BoolProperty();
        public readonly BoolProperty IsEnoughRes = new BoolProperty();
        public readonly BoolProperty ActionButtonVisibility = new BoolProperty();
        public readonly BoolProperty IsUnlocked = new BoolProperty();
        public readonly BoolProperty DurationTextVisibility = new BoolProperty();
        public readonly StringProperty InstantActionButtonText = new StringProperty();


        /// <summary>
        /// Switches to upgrade mode. It clears the construct fields and the robot reference, then
        /// forces a resubscribe so that Subscribe and Refresh run against the new object.
        /// </summary>
        public void SetSceneObjectForUpgrade(UserRef<SceneObject> sceneObjectRef)
        {
            _typeToBuild = null;
            _isConstructGoing = false;
            _sceneObjectRef = sceneObjectRef;
            _currentRobotRef.Reset();
            MarkAsDirtyAndResubscribe();
            IsUpgradable.Set(true);
        }

        /// <summary>
        /// Switches to construct mode for a type on a slot. If `currentSotRef` is set, the build
        /// replaces that robot. Then `_isConstructGoing` stays false, so the upgrade and robot
        /// paths are used instead of a plain buy.
        /// </summary>
        public void SetSceneObjectForContruct(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
        {
            _sceneObjectRef.Reset();
            _isConstructGoing = currentSotRef.IsNull;
            _slotId = slotId;
            _typeToBuild = type;
            _currentRobotRef = currentSotRef;
            MarkAsDirtyAndResubscribe();
        }

        /// <summary>
        /// Without an object reference and without a type, nothing is subscribed and Refresh never
        /// runs for this context.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            SceneObject sceneObject;
            if (_sceneObjectRef.IsNull)
            {
                if (_typeToBuild == null)
                {
                    return;
                }
                // Stores the buying object in `_sceneObjectRef`, so that Refresh and the click
                // handlers work on it as if it were an existing object.
                sceneObject = user.Buying.GetBuyingObject(_typeToBuild);
                _sceneObjectRef.Set(user, sceneObject);
            }
            else
                sceneObject = _sceneObjectRef.Get(user);

            // Refreshes on changes to buyability, on removed buildings, on construction start or
            // type change, and periodically through the normalized tick.
            Subscriber.Enable(sceneObject.Buyable.OnChanged);
            Subscriber.Enable(user.Sector.OnBuildingsRemoved);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                // The object no longer exists for this user, so all events are dropped instead of
                // refreshing a missing object.
                Subscriber.Unsubscribe();
                return;
            }

            // RefreshState must run before RefreshFull, because RefreshFull and RefreshSimple
            // branch on the `_state` it writes.
            RefreshState(user, sceneObject);
            RefreshFull(user, sceneObject);

            // Turns the periodic refresh on only while the object is in progress.
            RefreshObject(sceneObject);

            // Resetting this to false makes RefreshAnimation push fresh progress values on every
            // full refresh whenever the object is in progress.
            _wereInProgress = false;
            _notImmidiateConstruction = sceneObject.NextLevel > 0 && sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel).ConstructionSeconds != 0;
            RefreshAnimation(sceneObject);

            var isConstructionGoing = sceneObject.BuildingInfo != null && sceneObject.ConstructionInfo.IsInProgress;
            var isUpgrable = sceneObject.NextLevel > 0;
            var isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
            // `&&` binds tighter than `||`. The control shows for any upgradable or constructing
            // object, or for a broken object that is not a robot. A broken robot with no next
            // level and no construction hides it.
            UpgradeControllVisibility.Set(isUpgrable || isConstructionGoing || isBroken && sceneObject.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot);
            // `_isBroken` was set by RefreshFull just above. Repair is always available, so
            // missing requirements do not lock it.
            if (_isBroken)
            {
                IsUnlocked.Set(true);
                return;
            }
            // Unlocked when nothing is missing, or when every missing object is a black market
            // pack item. For example, a single missing pack item still counts as unlocked, while a
            // missing building does not.
            IsUnlocked.Set(
                    sceneObject.Buyable.MissingObjects == null ||
                    sceneObject.Buyable.MissingObjects.All(o => o.RequiredType == RequiredType.BlackMarketPackItem));
        }

        /// <summary>
        /// Periodic tick. In construct mode there is nothing running to track yet, so the tick
        /// turns itself off.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_isConstructGoing)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            var sceneObject = _sceneObjectRef.Get(user);
            RefreshState(user, sceneObject);
            RefreshFull(user, sceneObject);
            // Once construction is neither starting nor running and has no time left, only the
            // tick subscription is updated. This lets RefreshObject stop the tick when the work
            // finishes.
            if (!sceneObject.ConstructionInfo.IsStartingProgress && !sceneObject.ConstructionInfo.IsInProgress && !sceneObject.ConstructionInfo.LeftTime.HasValue)
            {
                RefreshObject(sceneObject);
                return;
            }
            RefreshSimple(sceneObject, user);
            RefreshAnimation(_sceneObjectRef.Get(user));
        }

        /// <summary>
        /// Keeps the normalized tick on exactly while `sceneObject.InProgress` is true.
        /// </summary>
        private void RefreshObject(SceneObject sceneObject)
        {
            if (sceneObject.InProgress)
            {
                Subscriber.EnableOnNormalized();
            }
            else
            {
                Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// Sets the button visibility for `_state`. In Idle, only the progress bar is hidden, and
        /// Boost and Cancel visibility keep their previous values.
        /// </summary>
        private void RefreshFull(UserReadGuard user, SceneObject sceneObject)
        {
            _isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
            _isBuilding = sceneObject.Type.IsBuilding;
            switch (_state)
            {
                case State.Idle:
                    ProgressVisibility.Set(false);
                    break;
                case State.InProgressCancelable:
                    ProgressVisibility.Set(_notImmidiateConstruction);
                    BoostVisability.Set(true);
                    CancelVisibility.Set(true);
                    break;
                case State.InProgressNonCancelable:
                    ProgressVisibility.Set(_notImmidiateConstruction);
                    BoostVisability.Set(true);
                    CancelVisibility.Set(false);
                    break;
                case State.InProgressNonCancelableNonBoostable:
                    ProgressVisibility.Set(_notImmidiateConstruction || _isBroken);
                    BoostVisability.Set(false);
                    CancelVisibility.Set(false);
                    break;
            }

            // The object counts as busy when the progress bar is showing or construction is
            // running. The action button is then hidden.
            var inProgress = ProgressVisibility.Value || sceneObject.ConstructionInfo.IsInProgress;

            // Robot-kind objects hide the action button once built, unless their type id is 800.
            ActionButtonVisibility.Set(!inProgress && (sceneObject.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot
                || sceneObject.TypeId == 800
                || !sceneObject.IsBuilt));

            // Result of the local storage check. The label choice below uses it to separate
            // upgrade from build.
            var isLocalBuild = user.Construction.CheckLocalStorage(sceneObject);

            if (_state == State.Idle)
            {
                // The first matching branch wins, so broken objects always show Repair. Level 1
                // with local storage falls through to the build labels, while level 2 or higher
                // shows Upgrade either way.
                if (_isBroken)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-repair");
                }
                else if ((sceneObject.Level != 0 && !isLocalBuild) ||
                    (sceneObject.Level > 1 && isLocalBuild != false) ||
                    sceneObject.TypeId == 110)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-upgrade");
                    InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantUpgrade");
                }
                else if (sceneObject.Type.IsTechnology)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-research");
                }
                else if (!_currentRobotRef.IsNull)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-replace");
                }
                else if (sceneObject.TypeId == 800)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
                    InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
                }
                else if (sceneObject.Type.BuildingInfo.DefensiveKind == DefensiveKind.Robot)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
                }
                else
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
                    InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
                }
            }
            else
            {

                // For any non-idle state, the timer and boost fields are refreshed instead of the
                // button labels.
                RefreshSimple(sceneObject, user);
            }
        }

        /// <summary>
        /// Updates the timer text and the boost button for the current state. Nothing is written
        /// while Idle.
        /// </summary>
        private void RefreshSimple(SceneObject sceneObject, UserReadGuard user)
        {
            if (_state != State.Idle)
            {
                if (sceneObject.ConstructionInfo.IsStartingProgress)
                {
                    // This text is overwritten below whenever a remaining time of more than one
                    // second exists.
                    DurationText.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
                }
                var time = sceneObject.ConstructionInfo.LeftTime;

                // The time is shown only above one second either way. For example, 0.5 s left
                // hides the timer and skips all boost fields.
                var visible = time.HasValue && Math.Abs(time.Value.TotalSeconds) > 1;
                DurationTextVisibility.Set(visible);
                if (!visible)
                {
                    return;
                }
                DurationText.Set(time.Value.GetDateTimeString(DateFormatModes.Full));
                if (_state == State.InProgressNonCancelableNonBoostable)
                {
                    // Non-boostable states stop after the timer, so the boost fields keep their
                    // last values.
                    return;
                }
                // Stored in `_boostCost` for OnBoostClick. When there is no price, the boost
                // fields are left untouched.
                _boostCost = user.Shop.GetInstantObjectBoostPrice(sceneObject, false);
                if (_boostCost == null)
                {
                    return;
                }
                // A boost is free when its gold price is not above zero.
                var isFreeBoost = !_boostCost.GoldMoney.IsGreaterThanZero();
                var isBuildingHelpAvailable = user.Alliance.Help.IsBuildingHelpAvailable(sceneObject);

                // BoostsHelper picks among free boost, alliance help request and paid boost.
                // ForceBoost is true only for the crystal-paid kind, which OnBoostClick then buys
                // directly.
                var boostType = BoostsHelper.GetBoostType(user, isFreeBoost, GetAllianceHelpRequestTypeId(sceneObject), isBuildingHelpAvailable);
                FreeBoost.Set(isFreeBoost);
                // Formats with no decimal places.
                BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
                BoostText.Set(GetBoostButtonText(boostType));
                ForceBoost.Set(boostType == BoostTypes.BoostWithCrystals);
                BoostType.Set((int)boostType);
                IsEnoughRes.Set(true);
            }
        }

        /// <summary>
        /// Buildings can ask the alliance for building help. Any other object, or null, gives no
        /// request type.
        /// </summary>
        private static AllianceHelpRequestTypeId? GetAllianceHelpRequestTypeId(SceneObject sceneObject)
        {
            return sceneObject != null && sceneObject.IsBuilding ? AllianceHelpRequestTypeId.Buildings : (AllianceHelpRequestTypeId?)null;
        }

        /// <summary>
        /// Free boost and help request have their own labels. Every other boost type uses the
        /// generic boost label.
        /// </summary>
        private static string GetBoostButtonText(BoostTypes boostTypes)
        {
            switch (boostTypes)
            {
                case BoostTypes.FreeBoost:
                    return Localizer.Instance.Localize("forms-techInfo-freeBoost");

                case BoostTypes.HelpRequest:
                    return Localizer.Instance.Localize("clanHelp-createRequest-button-askForHelp");

                default:
                    return Localizer.Instance.Localize("forms-techInfo-boost");
            }
        }

        /// <summary>
        /// Derives `_state` from the object alone. The result is Idle unless the object is
        /// upgrading and still has time left.
        /// </summary>
        private void RefreshState(UserReadGuard user, SceneObject sceneObject)
        {
            var isInProgress = sceneObject.IsUpgrading();
            // Broken only counts while upgrading, and it rules out both cancel and boost.
            var isBroken = isInProgress && sceneObject.IsBuilding && sceneObject.BuildingInfo.Broken;
            // Non-buildings can always be cancelled. Buildings can be cancelled unless their type
            // forbids it.
            var cancelAllowed = !sceneObject.Type.IsBuilding || !sceneObject.Type.BuildingInfo.CancelIsNotAllowed;

            var isLeftTime = sceneObject.HasLeftTime();
            bool isCancelable = false;
            if (!isBroken && cancelAllowed)
            {
                var cancelSecond = user.Shop.GetCancelTimeLeftSeconds(sceneObject);
                // Cancelling also needs a cancel time from the shop and a remaining time. For
                // example, a null cancel time gives InProgressNonCancelable.
                isCancelable = isInProgress && cancelSecond != null && isLeftTime;
            }
            // Non-buildings are boostable even without left time. Buildings need boost allowed and
            // time left.
            var isBoostable = !sceneObject.Type.IsBuilding || (sceneObject.Type.IsBuilding && !sceneObject.Type.BuildingInfo.BoostIsNotAllowed && isLeftTime);
            isBoostable = isBoostable && !isBroken;
            var nextState = State.Idle;

            if (isInProgress)
            {
                if (isLeftTime)
                {
                    if (!isBoostable)
                    {
                        nextState = State.InProgressNonCancelableNonBoostable;
                    }
                    else
                    {
                        nextState = isCancelable ? State.InProgressCancelable : State.InProgressNonCancelable;
                    }
                }
            }

            // Logs only real transitions, not every refresh.
            if (_state != nextState)
            {
                Log.Info("New State = " + nextState);
            }
            _state = nextState;
        }

        /// <summary>
        /// Checks the object under a short read, and releases the read before any command or popup
        /// runs.
        /// </summary>
        private void OnActionClick()
        {
            if (_sceneObjectRef.IsNull)
            {
                return;
            }
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = _sceneObjectRef.Get(user);
                if (sceneObject == null || sceneObject.ConstructionInfo.IsInProgress)
                {
                    return;
                }
            }
            // A broken object is repaired instead of upgraded.
            if (_isBroken)
            {
                new RepairBuildingCmd(_sceneObjectRef).Execute();
                return;
            }

            // Passes ExecuteUpgradeCmd as the callback, so a popup opened by the check can retry
            // the upgrade after the user resolves the problem.
            var cancualContruct = CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef, false, ExecuteUpgradeCmd);

            if (!cancualContruct)
            {
                return;
            }

            ExecuteUpgradeCmd();
        }

        /// <summary>
        /// Chooses between a plain buy, a building upgrade and a robot replacement, then lets
        /// MiniBankHelper confirm the price before running the chosen action.
        /// </summary>
        private void ExecuteUpgradeCmd()
        {
            if (!_isBuilding)
            {
                return;
            }

            // When a robot is being replaced, the id of the type to build serves as the robot id.
            var robotId = _currentRobotRef.IsNull ? (int?)null : _typeToBuild.Id;
            Action onOkAction;
            if (_isConstructGoing)
            {
                // Construct mode needs both a type and a slot. Without them the call throws rather
                // than buying.
                if (_typeToBuild == null || !_slotId.HasValue)
                {
                    throw new InvalidOperationException("Cannot construct building: missing arguments");
                }
                onOkAction = ConstructBuilding;
            }
            else
            {
                // A plain upgrade that cannot be bought right now opens the availability popup,
                // with this method as the retry callback.
                if (!robotId.HasValue && !CanUpgradeBuilding(_sceneObjectRef, false))
                {
                    AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
                    {
                        CurrentSceneObjectRef = _sceneObjectRef,
                        ConstructionCallback = ExecuteUpgradeCmd,
                    });
                    return;
                }
                onOkAction = robotId == null ? UpgradeBuilding : (Action)UpgradeRobot;
            }

            Resources price;
            // The price is read under the current or a new read of the user. It is then passed on
            // outside that read.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                price = GetPrice(user);
            }
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = price,
                    OnOkCallback = onOkAction
                });
        }

        /// <summary>
        /// Returns null when there is no object. Otherwise it returns the price of the next level,
        /// or for a robot replacement the result of Resources.Substract of that price and the
        /// current robot's level-1 price.
        /// </summary>
        private Resources GetPrice(UserReadGuard user)
        {
            if (_sceneObjectRef.IsNull)
            {
                return null;
            }
            var sceneObject = _sceneObjectRef.Get(user);
            var resources = user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel, true);

            if (_currentRobotRef.IsNull)
            {
                return resources;
            }
            var robot = _currentRobotRef.Get(user);
            var uprgadePrice = user.Shop.GetPrice(robot.Type, 1, true);
            resources = Resources.Substract(resources, uprgadePrice);
            return resources;
        }

        private void ConstructBuilding()
        {
            CallBuyCmd(false);
        }

        /// <summary>
        /// Opens building info for the robot when one is set, or else for the object. The upgrade
        /// command itself always targets `_currentRobotRef`.
        /// </summary>
        private void UpgradeRobot()
        {
            var soRef = !_currentRobotRef.IsNull ? _currentRobotRef : _sceneObjectRef;
            if (soRef.IsNull || _typeToBuild == null)
            {
                return;
            }
            var robotCommand = new UpgradeRobotCmd(_currentRobotRef, _typeToBuild.Id);
            robotCommand.IfOk(cmd =>
            {
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(soRef));
                // Removes the form below the newly opened one, so going back does not return to
                // the old info form.
                AppViewModel.Forms.RemovePrevious();
            }).Execute();
        }

        /// <summary>
        /// Runs a non-instant upgrade. After success it may offer the construction worker popup.
        /// </summary>
        private void UpgradeBuilding()
        {
            if (_sceneObjectRef.IsNull)
            {
                return;
            }
            var cmd = new UpgradeBuildingCmd(_sceneObjectRef, false);
            cmd.IfOk(c =>
            {
                CallConstructionWorkerPopup();
            }).Execute();
        }

        /// <summary>
        /// Instant purchase is refused for broken objects, non-buildings and robot replacements,
        /// even when the availability check passes.
        /// </summary>
        private void OnInstantClick()
        {
            if (_sceneObjectRef.IsNull)
            {
                return;
            }
            using (var user = AppModel.ReadUser())
            {
                var constructable1 = _sceneObjectRef.Get(user);
                if (constructable1 == null || constructable1.ConstructionInfo.IsInProgress)
                {
                    return;
                }
            }
            if (!CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef, true) || _isBroken
                || !_isBuilding || !_currentRobotRef.IsNull)
            {
                return;
            }
            Resources price;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var constructable = _sceneObjectRef.Get(user);
                // Instant price of the next level, confirmed by MiniBankHelper before
                // ExecuteCommand runs.
                price = user.Shop.GetInstantPrice(constructable.Type, constructable.NextLevel);
            }
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = price,
                    OnOkCallback = ExecuteCommand
                });
        }

        /// <summary>
        /// Instant counterpart of ExecuteUpgradeCmd. It buys in construct mode and otherwise
        /// upgrades instantly, or opens the availability popup with no retry callback.
        /// </summary>
        private void ExecuteCommand()
        {
            if (_isConstructGoing)
            {
                if (_typeToBuild == null || !_slotId.HasValue)
                {
                    throw new InvalidOperationException("Cannot construct building: missing arguments");
                }
                CallBuyCmd(true);
                return;
            }
            if (CanUpgradeBuilding(_sceneObjectRef, true))
            {
                new UpgradeBuildingCmd(_sceneObjectRef, true).Execute();
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
                {
                    CurrentSceneObjectRef = _sceneObjectRef,
                });
            }
        }

        /// <summary>
        /// Offers the construction worker popup only for a building of type id 110 at level 2, and
        /// only while fewer than 4 workers exist.
        /// </summary>
        private void CallConstructionWorkerPopup()
        {
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = _sceneObjectRef.Get(user);
                var isForge = sceneObject.IsBuilding && sceneObject.TypeId == 110 && sceneObject.Level == 2;
                if (!isForge)
                {
                    return;
                }
                if (user.ConstructionData.ConstructionWorkersCount >= 4)
                {
                    return;
                }
                // Shows the popup for the first first-deposit quest whose bonus grants
                // construction workers and has a deadline. The break keeps it to one popup.
                foreach (var questState in user.Quests.GetFirstDepositStates())
                {
                    var quest = user.Quests[questState.QuestId];
                    var bonus = user.Quests.GetBonuses(quest, questState);
                    if (bonus != null && questState.TimeDeadline.HasValue && bonus.ConstructionWorkers > 0)
                    {
                        AppViewModel.Alerts.Open(PopupType.ConstructionWorkerPopup, new ConstructionWorkerPopupContext.State
                        {
                            TimeDeadLine = questState.TimeDeadline.Value,
                            AggressivePackState = new UserRef<QuestState>(user, questState)
                        });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Buys `_typeToBuild` on `_slotId`. Nothing happens without a slot.
        /// </summary>
        private void CallBuyCmd(bool instant)
        {
            if (!_slotId.HasValue)
            {
                return;
            }
            var cmd = new BuyBuildingCmd(_typeToBuild, _slotId.Value, instant);
            cmd.IfStarting(c =>
            {
                // At the starting stage the request already carries the new scene object. The
                // context switches to upgrade mode on it, which also clears `_typeToBuild` and the
                // robot reference, then raises OnSceneObjectConstructionStarted.
                var asyncCmd = (BuyBuildingCmd) c;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var sceneObject = asyncCmd.Request.Value.SceneObject;
                    SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, sceneObject));
                    if (OnSceneObjectConstructionStarted != null)
                    {
                        OnSceneObjectConstructionStarted(user, sceneObject);
                    }
                }
            })
                .IfOk(cmd1 => _slotId = null)
                .Execute();
        }

        /// <summary>
        /// Cancel is ignored in construct mode, for non-buildings, and while a boost command is
        /// running.
        /// </summary>
        public void OnCancelClick()
        {
            if (_isConstructGoing || !_isBuilding || _isBoostProcessInProgress)
            {
                return;
            }
            var cancelCmd = new CancelBuyCmd(_sceneObjectRef);
            cancelCmd.IfOk(cmd =>
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var sceneObject = _sceneObjectRef.Get(user);
                    // Level 0 means the first construction was cancelled. The context goes back to
                    // construct mode with the object's type and slot before the form closes.
                    if (sceneObject.ConstructionInfo.Level == 0)
                    {
                        SetSceneObjectForContruct(sceneObject.Type, sceneObject.GraphicsInfo.SlotId, _currentRobotRef);
                    }
                }
                AppViewModel.Forms.Close();
            }).Execute();
        }

        /// <summary>
        /// Boost is ignored for non-buildings and while a boost is running. The order is free
        /// boost, then alliance help, then the boost form, then a direct paid boost.
        /// </summary>
        public void OnBoostClick()
        {
            if (!_isBuilding || _isBoostProcessInProgress)
            {
                return;
            }
            if (FreeBoost)
            {
                // A cancelled or failed free boost marks the context dirty so the controls are
                // redrawn. `_isBoostProcessInProgress` blocks repeated boost and cancel clicks
                // while the command runs.
                new BuyBuildingBoostCmd(_sceneObjectRef, null)
                    .IfCancelledOrError(cmd => MarkAsDirty())
                    .IfStarting(cmd => _isBoostProcessInProgress = true)
                    .IfFinished(cmd => _isBoostProcessInProgress = false)
                    .Execute();
                return;
            }
            // If a help request was sent, the click ends there.
            if (TryCreateAllianceHelpRequest(_sceneObjectRef))
                return;

            // Without ForceBoost, the boost form lets the user choose. With it, the cached
            // `_boostCost` is confirmed and the boost command runs.
            if (!ForceBoost.Value)
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_sceneObjectRef));
                return;
            }
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = _boostCost,
                OnOkCallback = new BuyBuildingBoostCmd(_sceneObjectRef, null).Execute
            });
        }

        /// <summary>
        /// Returns true only when a help request command was started. `_isHelpInProgress` blocks a
        /// second request while the first runs.
        /// </summary>
        private bool TryCreateAllianceHelpRequest(UserRef<SceneObject> soRef)
        {
            if (soRef.IsNull || _isHelpInProgress)
            {
                return false;
            }
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var sceneObject = soRef.Get(user);
                if (!user.Alliance.Help.IsBuildingHelpAvailable(sceneObject))
                {
                    return false;
                }
            }
            var addAllianceHelpCmd = new AddBuildingRequestAllianceHelpCmd(soRef, false, string.Empty);
            addAllianceHelpCmd
                .IfStarting(c => _isHelpInProgress = true)
                .IfFinished(c => _isHelpInProgress = false)
                .Execute();
            return true;
        }

        /// <summary>
        /// True only when the object exists and its normal or instant buy status is CanBeBought.
        /// </summary>
        private static bool CanUpgradeBuilding(UserRef<SceneObject> sceneObjectRef, bool instant)
        {
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = sceneObjectRef.Get(user);
                if (sceneObject == null)
                {
                    return false;
                }
                var statusType = !instant ? sceneObject.Buyable.Status : sceneObject.Buyable.StatusForInstantBuying;
                return statusType == BuyableStatus.CanBeBought;
            }
        }

        /// <summary>
        /// Remaining-work states from RefreshState. Idle covers both no work and work with no
        /// remaining time.
        /// </summary>
        private enum State
        {
            Idle,
            InProgressCancelable,
            InProgressNonCancelable,
            InProgressNonCancelableNonBoostable,
        }

        /// <summary>
        /// The progress bar needs the object in progress, work that takes time or a broken object,
        /// and a non-idle state.
        /// </summary>
        private void RefreshAnimation(SceneObject sceneObject)
        {
            ProgressVisibility.Set(sceneObject.InProgress && (_notImmidiateConstruction || _isBroken) && _state != State.Idle);

            // Values are pushed only when InProgress differs from the last seen value. For
            // example, a progress of 40 becomes 0.4.
            if (_wereInProgress != sceneObject.InProgress)
            {
                if (sceneObject.ConstructionInfo.Progress != null)
                    WorkProgress.Set(sceneObject.ConstructionInfo.Progress.Value/100f);
                if (sceneObject.ConstructionInfo.LeftTime != null)
                    ConstructionLeftSeconds.Set((float) sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds);
                _wereInProgress = sceneObject.InProgress;
            }

        }

        /// <summary>
        /// Checks whether a normal or instant build or upgrade may proceed. It returns true when
        /// allowed. Otherwise it opens the fitting message or popup, which gets `onOkCallback`
        /// where the popup supports it, and returns false.
        /// </summary>
        private bool CheckConstructionAvailability(UserRef<SceneObject> soRef, int? slotId,
            UserRef<SceneObject> upgradingRobot, bool isInstant = false, Action onOkCallback = null)
        {
            var startBuyingCost = 0;
            var isTechnology = false;
            var level = 0;
            var isBuildUnderProgress = false;
            var isUnderBuy = false;
            var missingObjectCount = 0;
            var isOccupiedBySoft = false;
            BuyableStatus statusType;
            Resources resourceDifference = null;
            Resources priceResources;
            BlackMarketPackType? itemType = null;
            // All data is read under one user read. Every popup is opened after that read is
            // released.
            using (var user = AppModel.ReadUser())
            {
                var soref = soRef.Get(user);
                // Whether the chosen slot already holds a building.
                isOccupiedBySoft = slotId != null && user.Sector.GetBuildingOnSlot(slotId.Value) != null;
                Resources robotResource = null;
                // Replacing a robot on an occupied slot uses the price difference against the
                // robot's level-1 price. It is then compared with the user's raw resources.
                if (!upgradingRobot.IsNull)
                {
                    if (isOccupiedBySoft)
                    {
                        var robot = upgradingRobot.Get(user);
                        var buildingPrice = user.Shop.GetPrice(soref.Type, 1, true);
                        var robotPrice = user.Shop.GetPrice(robot.Type, 1, true);
                        robotResource = Resources.Substract(buildingPrice, robotPrice);
                        resourceDifference = Resources.Substract(robotResource, user.Resources.Raw);
                    }
                }
                // The replacement price wins when present. Otherwise the normal or instant price
                // of the next level is used.
                priceResources = robotResource ?? (!isInstant
                    ? user.Shop.GetPrice(soref.Type, soref.NextLevel, true)
                    : user.Shop.GetInstantPrice(soref.Type, soref.NextLevel));
                startBuyingCost = soref.Buyable.MissingConstructionBlocks;
                statusType = !isInstant ? soref.Buyable.Status : soref.Buyable.StatusForInstantBuying;
                isTechnology = soref.IsTechnology;
                level = soref.Level;

                if (soref.Buyable.MissingObjects != null)
                {
                    var missingObject = soref.Buyable.MissingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
                    if (missingObject != null)
                    {
                        // Count still needed is the required count minus the pack items already
                        // owned. For example, 3 required with 1 owned gives 2.
                        missingObjectCount = missingObject.Count - user.BlackMarket.GetPackItemsCount((BlackMarketPackType)missingObject.TypeId);
                        itemType = (BlackMarketPackType)missingObject.TypeId;
                    }
                }

                isBuildUnderProgress = false;
                if (soref.ConstructionInfo != null)
                {
                    var constructionStartTime = soref.ConstructionInfo.ConstructionStartTime;
                    isBuildUnderProgress = constructionStartTime != null;
                }
            }
            // For a robot replacement, only a positive gold value in the difference blocks the
            // purchase. In that case the status switch below is skipped entirely.
            if (resourceDifference != null)
            {
                if (resourceDifference.GoldMoney > 0)
                {
                    MiniBankHelper.OpenMissingResourcesPopup(priceResources, null, null, 0, MissingResourcesMode.ResourcesPacksOffers, null, onOkCallback);
                    return false;
                }
                return true;
            }

            switch (statusType)
            {
                case BuyableStatus.RequiredObjectsMissing:

                    // Any missing requirement that is not a pack item gets a generic message
                    // without a callback.
                    if (itemType == null)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-MissingRequiredObject"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    }
                    else
                    {
                        var msg = Localizer.Instance.Localize("forms-formRequirement_buildingUpgrade_description");
                        // Any pack type other than UpgradeBuilding replaces the building text
                        // with a technology text naming the header of the required pack.
                        if (itemType != BlackMarketPackType.UpgradeBuilding)
                        {
                            var requiredPackItemName = "forms-blackMarketItems_technologyUpgradeHeader";
                            if (itemType == BlackMarketPackType.UpgradeTechnology2)
                            {
                                requiredPackItemName = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
                            }
                            msg = Localizer.Instance.Localize("forms-formRequirement_technologyUpgrade_description", Localizer.Instance.Localize(requiredPackItemName));
                        }
                        // Turns the missing pack count into resources for the info popup, which
                        // shows the chosen message.
                        var variaResource = AdditionalResources.GetAdditionalResources(itemType.Value, missingObjectCount);
                        MiniBankHelper.OpenMissingResourcesPopup(null, variaResource, null, 0, MissingResourcesMode.VariaResourcesInfo, msg, onOkCallback);
                    }
                    return false;
            
                case BuyableStatus.ObjectsOfSameGroupInProgress:
                    // If the object itself has a construction start time, the check just fails
                    // without a popup. Otherwise the availability popup lets the user deal with
                    // the other work in the same group.
                    if (isBuildUnderProgress)
                    {
                        return false;
                    }
                    AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
                        {
                            ConstructionCallback = onOkCallback,
                            CurrentSceneObjectRef = soRef
                        });
                    return false;
                case BuyableStatus.LowUserLevel:
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return false;
                case BuyableStatus.ObjectsLimitReached:
                    AppViewModel.Dialogs.OpenMessageBox(isTechnology
                                                  ? Localizer.Instance.Localize(
                                                      "controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched")
                                                  : Localizer.Instance.Localize(
                                                      "controls-upgradeObjectControll-warning-ObjectsLimitReached"),
                                                  DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return false;
                case BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel:
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(
                                                      "controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"),
                                                  DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return false;

                case BuyableStatus.NotEnoughResources:
                    // Offers the missing resources, with the missing construction blocks as the
                    // additional amount.
                    var additionalResources = new AdditionalResources(startBuyingCost, 0, 0, 0);
                    MiniBankHelper.OpenMissingResourcesPopup(priceResources, additionalResources, null, 0, MissingResourcesMode.ResourcesPacksOffers, null, onOkCallback);
                    return false;
                default:
                    // Any other status passes for upgrades. A new building also needs a chosen
                    // slot, and a free slot unless a robot is being replaced.
                    if (level != 0)
                    {
                        return true;
                    }
                    if (slotId == null)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotWasnNotChosen"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                        return false;
                    }
                    if (isOccupiedBySoft && upgradingRobot.IsNull)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotIsNotFree"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                        return false;
                    }
                    return true;
            }

        }
    }
}
