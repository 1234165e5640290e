/*
 * Runs step-based wizard flows for the player. A Unity singleton collects the Wizard components
 * under itself and drops those the server already lists as completed. It then either resumes a
 * wizard saved in local settings or starts the first one whose start condition matches an initial
 * snapshot of the user. After that, user-model, form, popup, map, scene and error notifications
 * each fill the one shared Event, run Check and let the Event reset on dispose. Check asks the
 * active wizard to finish, lets pending wizards start, advances steps and finally tries
 * cancelling, repeating from a fresh snapshot while anything keeps changing; completions go to the
 * server through AddCompletedWizardCmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Tracking;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views;
using Assets.Core.Views.Base;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    /// <summary>
    /// Singleton that keeps at most one wizard active at a time. _nonFinishedWizards holds the
    /// candidates in Wizard.SortMethod order, which decides which one wins when several could
    /// start. _activeWizard is the one whose steps each Check advances.
    /// </summary>
    public class WizardManager : SingletonBehavior<WizardManager>
    {
        /// <summary>
        /// Local settings key for the resume point; the stored value is "wizardId#stepId#userId",
        /// for example "3#7#1001".
        /// </summary>
        private const string StoredWizardKey = "StoredWizardKey";

        #region Inspector

        /// <summary>
        /// Wizards that cannot be displaced while active: CheckWizardsForStart starts nothing else
        /// over them, and TryForceWizardStart returns false.
        /// </summary>
        [WizardEnumsHelpers.WizardIdAsIntAttribute] public List<int> ImmutableWizards;

        /// <summary>
        /// While a wizard is active, only ids in this list may start on top of it, which cancels
        /// the active one. With no active wizard this list plays no part.
        /// </summary>
        [Header("Wizards with force start")]
        [Space(2f)]

        [WizardEnumsHelpers.WizardIdAsIntAttribute] public List<int> WizardsWithForceStart;

        [Obsolete("Use WizardsWithForceStart instead. Transfer current wizard with force start into WizardsWithForceStart")]
        [Space(2f)]
        [WizardEnumsHelpers.WizardIdAsIntAttribute] public int WizardWithForceStart;

        /// <summary>
        /// Starting or resuming one of these sets the error manager to ErrorManagerState.Wizard.
        /// Once the server accepts completion of one while no wizard is active, the state is set
        /// back to Default.
        /// </summary>
        [Header("Wizards with force relogin")]
        [Space(2f)]
        [WizardEnumsHelpers.WizardIdAsIntAttribute] public List<int> WizardsWithForceRelogin;

        #endregion

        /// <summary>
        /// The single running wizard, or null. Finishing, skipping and cancelling all set this to
        /// null, so others can start afterwards.
        /// </summary>
        private Wizard _activeWizard;
        /// <summary>
        /// Candidates not yet completed, filled from child components in OnStarting. Removing a
        /// finished id from here is what keeps that wizard from starting again.
        /// </summary>
        private readonly List<Wizard> _nonFinishedWizards = new List<Wizard>();
        /// <summary>
        /// One reused event object. Each handler fills it with a Make call and runs Check inside a
        /// using block; Dispose then resets it, so it holds data only while one notification is
        /// handled.
        /// </summary>
        private readonly Event _currentEvent = new Event();
        private WizardPopupManager _wPopup;
        /// <summary>
        /// Set by SkipWizard; from then on wizards marked AffectedByUserSkip are not offered a
        /// start. Nothing in this class clears it.
        /// </summary>
        private bool _wizardWasSkipped;

        /// <summary>
        /// Cached user level, read in OnStarting and updated by OnLevelChanged. It is used for
        /// ConstrainedByLevel gating without taking a user read guard.
        /// </summary>
        private int _userLevel;

        /// <summary>
        /// Static, so callers can wait for a manager that does not exist yet. It is raised near the
        /// end of OnStarting, when wizards are enabled and candidates remain.
        /// </summary>
        public static event Action Created;
        /// <summary>
        /// Raised after the active wizard or its current step changed, so listeners can refresh.
        /// </summary>
        public event Action ActiveWizardStepsChanged;

        /// <summary>
        /// Returns the manager when it exists. Otherwise returns null and calls onCreated once,
        /// the next time a manager raises Created.
        /// </summary>
        public static WizardManager TryGetManagerInstance(Action onCreated)
        {
            if (Instance != null)
            {
                return Instance;
            }

            // The handler must unsubscribe itself before calling onCreated. Declaring once as null
            // first lets the lambda refer to its own variable.
            Action once = null;
            once = () =>
            {
                Created -= once;
                onCreated();
            };
            Created += once;
            return null;
        }

        #region Local

        /// <summary>
        /// Resumes a wizard saved by SaveWizardLocalData. It returns false and starts nothing in
        /// these cases: no data is stored, the stored user is not AppModel.UserId, the wizard id is
        /// not pending, or ForceStart leaves the wizard not running. On success the wizard leaves
        /// the pending list, becomes active and its steps are checked against the current event.
        /// </summary>
        protected bool TryLoadWizardLocalData()
        {
            string rawData = AppModel.Settings.Local.GetString(StoredWizardKey);

            if (string.IsNullOrEmpty(rawData))
            {
                return false;
            }

            var splittedData = rawData.Split('#');

            if (splittedData.Length == 0)
            {
                return false;
            }

            var wId = 0;
            var stId = 0;
            var userId = 0L;

            // The parts are wizard id, step id and user id, in that order. A part that fails to
            // parse leaves its value at 0.
            int.TryParse(splittedData[0], out wId);
            int.TryParse(splittedData[1], out stId);
            long.TryParse(splittedData[2], out userId);

            // Data saved for another account is ignored: for example, "3#7#1001" only resumes for
            // user 1001.
            var correctData = wId >= 0 && stId >= 0 && userId == AppModel.UserId;

            if (!correctData)
            {
                return false;
            }

            var wizard = _nonFinishedWizards.FirstOrDefault(x => x.Id == wId);

            if (wizard == null)
            {
                return false;
            }

            // ForceStart jumps straight to the saved step. Running is checked afterwards, and a
            // wizard that did not start is not taken as active.
            wizard.ForceStart(stId);

            if (!wizard.Running)
            {
                return false;
            }

            if (WizardsWithForceRelogin.Contains(wizard.Id))
            {
                AppModel.Errors.SetState(ErrorManagerState.Wizard);
            }

            _nonFinishedWizards.RemoveFast(wizard);
            _activeWizard = wizard;

            // Lets the resumed wizard advance at once if the initial event already satisfies its
            // current step.
            CheckSteps();

            return true;
        }

        /// <summary>
        /// Deletes the resume point and saves the settings at once. It is called when wizards
        /// finish and when a loading scene is entered.
        /// </summary>
        protected void RemoveWizardLocalData()
        {
            AppModel.Settings.Local.DeleteKey(StoredWizardKey);
            AppModel.Settings.Local.Save();
        }

        /// <summary>
        /// Stores the resume point only when the active wizard's current step is marked as a resume
        /// point, so a resume always lands on such a step. Otherwise any value stored earlier stays
        /// as it is.
        /// </summary>
        protected void SaveWizardLocalData()
        {
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null || !_activeWizard.IsResumePoint)
            {
                return;
            }

            var data = new StringBuilder();
            data.Append(_activeWizard.Id);
            data.Append("#");
            data.Append(_activeWizard.CurrentActiveStep.Id);
            data.Append("#");
            data.Append(AppModel.UserId);

            AppModel.Settings.Local.SetString(StoredWizardKey, data.ToString());
            AppModel.Settings.Local.Save();
        }

        #endregion

        #region Sound

        /// <summary>
        /// Sound track name of the current step, or an empty string when there is no active step.
        /// </summary>
        internal string GetSoudTrack()
        {
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null)
            {
                return string.Empty;
            }

            return _activeWizard.CurrentActiveStep.GetSounTrackName();
        }

        #endregion

        #region Unity callbacks

        /// <summary>
        /// The build index is cast to SceneId. Entering a main scene hooks its context's map-state
        /// events. Entering a loading scene drops the resume point and destroys this component, not
        /// its GameObject.
        /// </summary>
        private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            SceneId id = (SceneId) scene.buildIndex;

            switch (id)
            {
                case SceneId.Main:
                case SceneId.MainSync:
                    TrySubscribeSceneContext();
                    break;
                case SceneId.Loading:
                case SceneId.IntroLoading:
                    RemoveWizardLocalData();
                    DestroyImmediate(this);
                    break;
            }
        }

        /// <summary>
        /// Hands itself to TryGetContext as the callback and blocks the scene's automatic first
        /// form only when a context is returned. It is used right after a wizard starts or resumes
        /// in OnStarting.
        /// </summary>
        private void TryPreventFormOpening()
        {
            MainSceneContext c = AppViewModel<MainSceneManager>.Impl.TryGetContext(TryPreventFormOpening);

            if (c != null)
            {
                c.AutoFirstOpening.PreventAutoStart();
            }
        }

        /// <summary>
        /// Counterpart used by skip and cancel: clears the auto-opening restriction so forms may
        /// open automatically again.
        /// </summary>
        private void ResetAutoStartRestriction()
        {
            MainSceneContext c = AppViewModel<MainSceneManager>.Impl.TryGetContext(ResetAutoStartRestriction);

            if (c != null && c.AutoFirstOpening != null)
            {
                c.AutoFirstOpening.Reset();
            }
        }

        /// <summary>
        /// Hooks every notification that feeds the shared event. User-model events are subscribed
        /// under a read guard, while map-state events are hooked separately per scene in
        /// TrySubscribeSceneContext. Unsubscribe undoes this and is called from OnDisable and from
        /// OnStarting.
        /// </summary>
        protected void Subscribe()
        {
            using (UserReadGuard u = AppModel.ReadUser())
            {
                u.Alliance.OnChanged.Subscribe(OnAllianceChanged);
                u.Sector.OnBuildingFinished.Subscribe(OnBuildingChanged);
                u.Sector.OnBuildingsAdded.Subscribe(OnBuildingChanged);
                u.Sector.OnBuildingUpgradeStarted.Subscribe(OnBuildingChanged);
                u.Quests.QuestStateChanged.Subscribe(OnQuestStateChanged);
                u.Troops.Factory.OnTroopsOrderChanged.Subscribe(OnTroopsOrderChanged);
                u.Technologies.OnChanged.Subscribe(OnTechChanged);
                u.Experience.OnLevelChanged.Subscribe(OnLevelChanged);
            }

            ErrorPopupManager.ErrorOccured += OnErrorOccurred;

            AppViewModel.OnRestarting += OnRestarting;
            AppViewModel.OnSceneLoaded += OnSceneChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += FormsChainChanged;
            AppViewModel.Forms.OnFormStateChanged += OnFormStateChanged;

            for (int i = 0; i < AppViewModel.PopupManagers.Length; i++)
            {
                AppViewModel.PopupManagers[i].PopupChanged += OnPopupChanged;
            }

            SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
        }

        /// <summary>
        /// Destroys the whole GameObject, not just this component. Unity calls OnDisable on
        /// destruction, which unsubscribes when wizards are enabled.
        /// </summary>
        private void OnRestarting()
        {
            DestroyObject(gameObject);
        }

        /// <summary>
        /// User-model handlers are removed only while AppModel.IsActive. View-model, popup and
        /// SceneManager handlers are always removed, and the map handlers are removed through the
        /// current context if there is one.
        /// </summary>
        protected void Unsubscribe()
        {
            if (AppModel.IsActive)
            {
                using (UserReadGuard u = AppModel.ReadUser())
                {
                    u.Alliance.OnChanged.Unsubscribe(OnAllianceChanged);
                    u.Sector.OnBuildingFinished.Unsubscribe(OnBuildingChanged);
                    u.Sector.OnBuildingsAdded.Unsubscribe(OnBuildingChanged);
                    u.Sector.OnBuildingUpgradeStarted.Unsubscribe(OnBuildingChanged);
                    u.Quests.QuestStateChanged.Unsubscribe(OnQuestStateChanged);
                    u.Troops.Factory.OnTroopsOrderChanged.Unsubscribe(OnTroopsOrderChanged);
                    u.Technologies.OnChanged.Unsubscribe(OnTechChanged);
                    u.Experience.OnLevelChanged.Unsubscribe(OnLevelChanged);
                }
            }

            ErrorPopupManager.ErrorOccured -= OnErrorOccurred;

            AppViewModel.OnRestarting -= OnRestarting;
            AppViewModel.OnSceneLoaded -= OnSceneChanged;
            AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= FormsChainChanged;

            TryUnsubscribeMainSceneContext();

            for (int i = 0; i < AppViewModel.PopupManagers.Length; i++)
            {
                AppViewModel.PopupManagers[i].PopupChanged -= OnPopupChanged;
            }

            SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
        }

        /// <summary>
        /// Map changes reach OnMapStateChanged from two sources: sector activity and the global map
        /// mode.
        /// </summary>
        private void TrySubscribeSceneContext()
        {
            MainSceneContext c = AppViewModel<MainSceneManager>.Impl.TryGetContext(TrySubscribeSceneContext);

            if (c != null)
            {
                c.SectorActive.OnChange += OnMapStateChanged;
                c.GlobalMap.GlobalMapMode.OnChange += OnMapStateChanged;
            }
        }

        private void TryUnsubscribeMainSceneContext()
        {
            MainSceneContext c = AppViewModel<MainSceneManager>.Impl.TryGetContext(TryUnsubscribeMainSceneContext);

            if (c != null)
            {
                c.SectorActive.OnChange -= OnMapStateChanged;
                c.GlobalMap.GlobalMapMode.OnChange -= OnMapStateChanged;
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Unique id of the active step as the wizard reports it, or -1 when no wizard is active.
        /// MakeExplicitCall compares its argument against this value.
        /// </summary>
        public int ActiveWizardStepId
        {
            get { return _activeWizard == null ? -1 : _activeWizard.GetActiveStepUniqueId(); }
        }

        public bool HasActiveWizard
        {
            get { return _activeWizard != null; }
        }

        /// <summary>
        /// Created on first access and kept for later calls.
        /// </summary>
        public WizardPopupManager Popup
        {
            get { return _wPopup ?? (_wPopup = new WizardPopupManager()); }
        }

        /// <summary>
        /// True only when a step is current and that step's state blocks the screen.
        /// </summary>
        public bool IsWizardAssistantShown
        {
            get { return _activeWizard != null && _activeWizard.CurrentActiveStep != null && _activeWizard.CurrentActiveStep.State.BlocksScreen; }
        }

        public int ActiveWizardId
        {
            get
            {
                if (_activeWizard != null)
                {
                    return _activeWizard.Id;
                }

                return -1;
            }
        }

        /// <summary>
        /// Startup. With wizards disabled in settings, nothing is loaded and Created is not raised.
        /// Otherwise child Wizard components become candidates and those in the server's
        /// CompletedWizards are dropped. Then either the stored resume point is restored, or the
        /// first candidate in sorted order that passes TryStart on an initial snapshot becomes
        /// active. Created fires afterwards, then ActiveWizardStepsChanged if something started.
        /// </summary>
        protected override void OnStarting()
        {
            if (!SingletonBehavior<AppView>.Instance.Settings.ActivateWizard)
            {
                return;
            }

            GetComponentsInChildren(_nonFinishedWizards);

            bool changedState = false;

            using (UserReadGuard user = AppModel.ReadUser())
            {
                _userLevel = user.Experience.Level;
                _currentEvent.MakeInitial(user);

                // The index advances only when nothing was removed, so the element that takes slot
                // i after a removal is also examined.
                for (int i = 0; i < _nonFinishedWizards.Count;)
                {
                    Wizard w = _nonFinishedWizards[i];

                    UserQuestDataWizard wzData = user.RawGameData.QuestData.WizardData;

                    if (wzData != null && wzData.CompletedWizards != null && wzData.CompletedWizards.Contains(w.Id))
                    {
                        _nonFinishedWizards.RemoveFastAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // With no candidates left, no wizard can run, so notifications are unhooked at
                // once; Created is not raised in this case.
                if (_nonFinishedWizards.Count == 0)
                {
                    Unsubscribe();
                    return;
                }

                // Order matters: the first candidate whose start succeeds wins, both here and in
                // CheckWizardsForStart.
                _nonFinishedWizards.Sort(Wizard.SortMethod);

                // The initial event built above is reset when this block ends, after the
                // candidates have been evaluated against it.
                using (_currentEvent)
                {
                    if (TryLoadWizardLocalData())
                    {
                        changedState = true;
                        TryPreventFormOpening();
                    }
                    else
                    {
                        for (int i = 0; i < _nonFinishedWizards.Count;)
                        {
                            Wizard w = _nonFinishedWizards[i];

                            // A candidate whose completion condition already holds is reported as
                            // completed instead of started. continue keeps i unchanged, so the
                            // element now at i is checked next.
                            if (w.IsFinishedByCondition(_currentEvent))
                            {
                                _nonFinishedWizards.RemoveFastAt(i);
                                new AddCompletedWizardCmd((WizardKindId) w.Id).Execute();
                                continue;
                            }

                            if (_activeWizard == null)
                            {
                                // The second argument is true only for this startup attempt;
                                // CheckWizardsForStart passes false.
                                if (w.TryStart(_currentEvent, true))
                                {
                                    if (w.RemoveAfterStart)
                                    {
                                        _nonFinishedWizards.RemoveFastAt(i);
                                    }

                                    if (WizardsWithForceRelogin.Contains(w.Id))
                                    {
                                        AppModel.Errors.SetState(ErrorManagerState.Wizard);
                                    }

                                    _activeWizard = w;
                                    changedState = true;
                                    CheckSteps();

                                    TryPreventFormOpening();

                                    // Only one wizard starts. Candidates after it are not checked
                                    // for completion in this pass.
                                    break;
                                }
                            }

                            i++;
                        }
                    }
                }
            }

            if (Created != null)
            {
                Created();
            }

            if (changedState && ActiveWizardStepsChanged != null)
            {
                ActiveWizardStepsChanged();
            }
        }

        /// <summary>
        /// Subscriptions follow the component's enabled state, but only when wizards are enabled in
        /// settings.
        /// </summary>
        protected void OnEnable()
        {
            if (!SingletonBehavior<AppView>.Instance.Settings.ActivateWizard)
            {
                return;
            }

            Subscribe();
        }

        /// <summary>
        /// AppView or its settings may already be gone when this runs during teardown, hence the
        /// null checks before deciding to unsubscribe.
        /// </summary>
        protected void OnDisable()
        {
            if (SingletonBehavior<AppView>.Instance != null &&
                SingletonBehavior<AppView>.Instance.Settings != null &&
                SingletonBehavior<AppView>.Instance.Settings.ActivateWizard)
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// Starts wizardId at stepid without testing its start condition. It fails when the active
        /// wizard is immutable or wizardId is not pending. Otherwise the active wizard is
        /// cancelled, the new one is forced in, and one TryCheck runs against a fresh initial
        /// snapshot. A completed wizard cannot be forced because it is no longer in the pending
        /// list.
        /// </summary>
        public bool TryForceWizardStart(int wizardId, int stepid = 0)
        {
            if (_activeWizard != null)
            {
                if (ImmutableWizards.Contains(_activeWizard.Id))
                {
                    return false;
                }

                _activeWizard.ForceCancel();
                _activeWizard = null;
            }

            Wizard w = _nonFinishedWizards.FirstOrDefault(x => x.Id == wizardId);

            if (w == null)
            {
                return false;
            }

            w.ForceStart(stepid);
            _activeWizard = w;

            _currentEvent.Reset();
            using (UserReadGuard u = AppModel.ReadUser())
            {
                _currentEvent.MakeInitial(u);
                TryCheck();
            }

            return true;
        }

        /// <summary>
        /// Cancels the active wizard and completes the ids in its WizardsWillCompleteBySkipCurrent.
        /// Example: active id 4 with list {4,5} goes through OnWizardFinished with 4 and 5, which
        /// also drops the resume point. With list {5,6}, only 5 and 6 are finished; 4 is not marked
        /// completed and may start again later.
        /// </summary>
        public void SkipWizard()
        {
            // Runs even when there is no wizard to skip.
            ResetAutoStartRestriction();

            if (_activeWizard == null || !_activeWizard.ForceCancel())
            {
                return;
            }

            _wizardWasSkipped = true;

            new TrackUserSkippedTutorialCmd().Execute();

            bool dependantOnCurrent = _activeWizard.WizardsWillCompleteBySkipCurrent.Any(w => w == _activeWizard.Id);

            WizardKindId[] allFinishedWizards = dependantOnCurrent
                ? _activeWizard.WizardsWillCompleteBySkipCurrent.Cast<WizardKindId>().ToArray()
                : _activeWizard.WizardsWillCompleteBySkipCurrent.Where(w => w != _activeWizard.Id).Cast<WizardKindId>().ToArray();

            if (dependantOnCurrent)
            {
                OnWizardFinished(allFinishedWizards);
            }
            else
            {
                FinishWizards(allFinishedWizards);
            }

            _activeWizard = null;

            if (ActiveWizardStepsChanged != null)
            {
                ActiveWizardStepsChanged();
            }
        }

        /// <summary>
        /// Like SkipWizard, but it completes nothing and leaves the skip flag unset, so the
        /// cancelled wizard stays a candidate.
        /// </summary>
        public void CancelWizard()
        {
            ResetAutoStartRestriction();

            if (_activeWizard == null)
            {
                return;
            }

            if (!_activeWizard.ForceCancel())
            {
                return;
            }

            _activeWizard = null;

            if (ActiveWizardStepsChanged != null)
            {
                ActiveWizardStepsChanged();
            }
        }

        /// <summary>
        /// Runs a check with an explicit-call event, but only if activeStepId still names the
        /// current step. A call made for a step that has since changed is ignored.
        /// </summary>
        public void MakeExplicitCall(int activeStepId)
        {
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null || ActiveWizardStepId != activeStepId)
            {
                return;
            }

            _currentEvent.MakeExplicitCall();

            using (_currentEvent)
            {
                Check();
            }
        }

        /// <summary>
        /// Jumps the active wizard to a step without running Check, then notifies listeners.
        /// convertToSimpleId is passed through to ForceStepSet.
        /// </summary>
        public void MakeForceStepCall(int requiredStepid, bool convertToSimpleId)
        {
            if (_activeWizard == null)
            {
                return;
            }

            _activeWizard.ForceStepSet(requiredStepid, convertToSimpleId);

            if (ActiveWizardStepsChanged != null)
            {
                ActiveWizardStepsChanged();
            }
        }

        /// <summary>
        /// Opens the popup for the current step unless a popup is already open.
        /// </summary>
        public void ShowWizardPopup()
        {
            if (_activeWizard != null && !Popup.PopupOpened && _activeWizard.CurrentActiveStep != null)
            {
                Popup.Open(_activeWizard.CurrentActiveStep.State);
            }
        }

        #endregion

        #region Internal logic

        /// <summary>
        /// One pass over the current event, in fixed order: finish the active wizard, offer starts,
        /// advance steps. Only if none of these changed anything does it try cancelling the active
        /// wizard. It returns true when any step changed state, and saves the resume point whenever
        /// the steps moved.
        /// </summary>
        private bool TryCheck()
        {
            bool changedState = false;

            changedState |= CheckActiveWizardsForEnd();
            changedState |= CheckWizardsForStart();

            bool stepsChanged = CheckSteps();

            if (stepsChanged)
            {
                SaveWizardLocalData();
            }

            changedState |= stepsChanged;

            if (!changedState)
            {
                changedState |= CheckActiveWizardForCancel();
            }

            return changedState;
        }

        /// <summary>
        /// Runs TryCheck on the event that triggered it. If that changed anything, the event is
        /// replaced by an initial snapshot and TryCheck repeats until nothing changes, so one
        /// change can cascade, such as a finished wizard letting the next one start. Ten
        /// consecutive changes are allowed; the eleventh throws InvalidOperationException.
        /// Listeners are notified only when the first pass changed something.
        /// </summary>
        private void Check()
        {
            if (!TryCheck())
            {
                return;
            }

            _currentEvent.Reset();

            // The user guard stays open for the whole loop, because every repeated TryCheck reads
            // the snapshot's user.
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                _currentEvent.MakeInitial(user);

                int tries = 0;

                while (TryCheck())
                {
                    tries++;

                    if (tries > 10)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            if (ActiveWizardStepsChanged != null)
            {
                ActiveWizardStepsChanged();
            }
        }

        /// <summary>
        /// True when the active wizard moved to another step for the current event.
        /// </summary>
        private bool CheckSteps()
        {
            if (_activeWizard == null)
            {
                return false;
            }

            return _activeWizard.CheckSteps(_currentEvent);
        }

        /// <summary>
        /// When the active wizard's cancel condition holds, the resume point is saved first, while
        /// the wizard is still active. Its internal states are then reset and it stops being
        /// active. It is not removed from the pending list here.
        /// </summary>
        private bool CheckActiveWizardForCancel()
        {
            if (_activeWizard == null)
            {
                return false;
            }

            if (_activeWizard.TryCancel(_currentEvent))
            {
                SaveWizardLocalData();

                _activeWizard.ResetWizardInternalStates();
                _activeWizard = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// When the active wizard's finish condition holds, the wizard itself is completed together
        /// with any ids in WizardsWillCompleteByFinishCurrent. Example: active 2 with list {6}
        /// completes 2 and 6 together.
        /// </summary>
        private bool CheckActiveWizardsForEnd()
        {
            if (_activeWizard == null || !_activeWizard.TryFinish(_currentEvent))
            {
                return false;
            }

            if (_activeWizard.WizardsWillCompleteByFinishCurrent.Count != 0)
            {
                List<int> finishedWizards = _activeWizard.WizardsWillCompleteByFinishCurrent;
                // Appends to the list the wizard itself holds, not to a copy.
                finishedWizards.Add(_activeWizard.Id);

                OnWizardFinished(finishedWizards.Cast<WizardKindId>().ToArray());
            }
            else
            {
                OnWizardFinished((WizardKindId) _activeWizard.Id);
            }

            return true;
        }

        /// <summary>
        /// Offers a start to each candidate in sorted order and stops at the first that starts. A
        /// candidate is skipped when the user level is below a positive ConstrainedByLevel. It is
        /// also skipped when a wizard is active and either that wizard is immutable or the
        /// candidate is not in WizardsWithForceStart, or when the user skipped and the candidate is
        /// AffectedByUserSkip. Example: level 5 against ConstrainedByLevel 8 is skipped; a
        /// ConstrainedByLevel of 0 never gates.
        /// </summary>
        private bool CheckWizardsForStart()
        {
            for (int i = 0; i < _nonFinishedWizards.Count; i++)
            {
                Wizard w = _nonFinishedWizards[i];

                if (w.ConstrainedByLevel > 0 && _userLevel < w.ConstrainedByLevel)
                {
                    continue;
                }

                if (_activeWizard != null &&
                    (ImmutableWizards.Contains(_activeWizard.Id) || !WizardsWithForceStart.Contains(w.Id)))
                {
                    continue;
                }

                if (_wizardWasSkipped && w.AffectedByUserSkip)
                {
                    continue;
                }

                if (w.TryStart(_currentEvent, false))
                {
                    if (WizardsWithForceRelogin.Contains(w.Id))
                    {
                        AppModel.Errors.SetState(ErrorManagerState.Wizard);
                    }

                    // OnWizardStarting replaces the active wizard before SaveWizardLocalData runs,
                    // so the stored point refers to the new wizard.
                    OnWizardStarting(w);
                    SaveWizardLocalData();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing without an active wizard. Otherwise it completes the given ids, drops the
        /// resume point, re-sorts the candidates and clears the active wizard.
        /// </summary>
        private void OnWizardFinished(params WizardKindId[] wizards)
        {
            if (_activeWizard == null)
            {
                return;
            }

            FinishWizards(wizards);

            RemoveWizardLocalData();

            _nonFinishedWizards.Sort(Wizard.SortMethod);
            _activeWizard = null;
        }

        /// <summary>
        /// Removes each given id from the candidates, ignoring ids not present. It then sends every
        /// given id, present or not, in one AddCompletedWizardCmd; an empty array sends nothing.
        /// </summary>
        private void FinishWizards(params WizardKindId[] wizards)
        {
            if (wizards.Length == 0)
            {
                return;
            }

            for (int i = 0; i < wizards.Length; i++)
            {
                Wizard w = _nonFinishedWizards.FirstOrDefault(x => x.Id == (int) wizards[i]);

                if (w != null)
                {
                    _nonFinishedWizards.RemoveFast(w);
                }
            }

            var cmd = new AddCompletedWizardCmd(wizards);

            // The callback reads _activeWizard when the command succeeds, not when it was built.
            // After OnWizardFinished it is null, and the error state returns to Default if a
            // relogin wizard was among the finished ones. If a relogin wizard is active by then,
            // the Wizard state is set again.
            cmd.IfOk(cmd1 =>
            {
                if (_activeWizard == null)
                {
                    if (wizards.Any(ww => WizardsWithForceRelogin.Contains(ww)))
                    {
                        AppModel.Errors.SetState(ErrorManagerState.Default);
                    }
                }
                else if (WizardsWithForceRelogin.Contains(_activeWizard.Id))
                {
                    AppModel.Errors.SetState(ErrorManagerState.Wizard);
                }
            }).Execute();
        }

        /// <summary>
        /// Removes a RemoveAfterStart wizard from the candidates and re-sorts them. It then cancels
        /// any wizard being replaced and activates the new one.
        /// </summary>
        private void OnWizardStarting(Wizard w)
        {
            if (w.RemoveAfterStart)
            {
                _nonFinishedWizards.RemoveFast(w);
                _nonFinishedWizards.Sort(Wizard.SortMethod);
            }

            if (_activeWizard != null)
            {
                _activeWizard.ForceCancel();
            }

            w.Activate();
            _activeWizard = w;
        }

        #endregion

        #region SceenObjects

        /// <summary>
        /// Each handler below fills the shared event with its notification and runs Check; the
        /// using block resets the event afterwards.
        /// </summary>
        private void OnTechChanged(UserReadGuard user, SceneObject so)
        {
            _currentEvent.Make(user, so);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnBuildingChanged(UserReadGuard user, SceneObject so)
        {
            _currentEvent.Make(user, so);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnFormStateChanged(IFormState formState)
        {
            _currentEvent.Make(formState);

            using (_currentEvent)
            {
                Check();
            }
        }

        /// <summary>
        /// Map event: opened is true when the sector is not active, and towersMode is true when the
        /// global map is in Towers mode.
        /// </summary>
        private void OnMapStateChanged()
        {
            MainSceneContext mainSceneContext = AppViewModel<MainSceneManager>.Impl.Context;

            _currentEvent.Make(!mainSceneContext.SectorActive.Value, mainSceneContext.GlobalMap.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.Towers);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnPopupChanged(IPopupState popupState)
        {
            _currentEvent.Make(popupState);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnQuestStateChanged(UserReadGuard user, QuestState questState)
        {
            _currentEvent.Make(user, questState);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void FormsChainChanged()
        {
            _currentEvent.Make(AppViewModel.Forms.FormsChainOpened.Value);

            using (_currentEvent)
            {
                Check();
            }
        }

        /// <summary>
        /// The scene event carries no data; the scene id is read from AppViewModel when the values
        /// are built.
        /// </summary>
        private void OnSceneChanged()
        {
            _currentEvent.Make();

            using (_currentEvent)
            {
                Check();
            }
        }

        /// <summary>
        /// Only caches the level and runs no check. A wizard gated by level can therefore start on
        /// the next notification of another kind.
        /// </summary>
        private void OnLevelChanged(UserReadGuard user)
        {
            _userLevel = user.Experience.Level;
        }

        /// <summary>
        /// Alliance changes are evaluated as a full initial snapshot, so membership and rank
        /// conditions are seen along with every other snapshot fact.
        /// </summary>
        private void OnAllianceChanged(UserReadGuard user)
        {
            _currentEvent.MakeInitial(user);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnTroopsOrderChanged(UserReadGuard user, TroopsOrder order)
        {
            _currentEvent.Make(user, order);

            using (_currentEvent)
            {
                Check();
            }
        }

        /// <summary>
        /// The error event carries nothing beyond its condition code.
        /// </summary>
        private void OnErrorOccurred()
        {
            _currentEvent.MakeErrorState();

            using (_currentEvent)
            {
                Check();
            }
        }

        #endregion

        /// <summary>
        /// Holds one notification at a time as a type code plus the objects it needs. It converts
        /// that into the integer list a WizardCondition tests: the first element is a ConditionType
        /// value and the rest is payload. Every builder clears and refills the same _statesCache
        /// list and returns it, so a returned list is valid only until the next builder runs.
        /// </summary>
        internal class Event : IDisposable
        {
            /// <summary>
            /// Booleans appear in payloads as 1 and 0.
            /// </summary>
            private const int True = 1;
            private const int False = 0;

            /// <summary>
            /// Index into EventType, or -1 after Reset, when no event is held.
            /// </summary>
            public int _type;

            private UserReadGuard _user;
            private SceneObject _sceneObject;
            private QuestState _quest;
            private TroopsOrder _troopsOrder;

            private IFormState _form;
            private IPopupState _popup;
            private bool _enabled;
            private bool _mapModeIsTowers;

            /// <summary>
            /// Shared buffer that every value builder returns.
            /// </summary>
            private readonly List<int> _statesCache = new List<int>();

            /// <summary>
            /// Dispose only resets, which is what lets handlers scope the event with using.
            /// </summary>
            void IDisposable.Dispose()
            {
                Reset();
            }

            public void Make(UserReadGuard user, SceneObject sceneObject)
            {
                Reset();

                _type = (int) EventType.SceneObject;
                _user = user;
                _sceneObject = sceneObject;
            }

            public void Make(UserReadGuard user, QuestState quest)
            {
                Reset();
                _type = (int) EventType.Quest;
                _user = user;
                _quest = quest;
            }

            public void Make(UserReadGuard user, TroopsOrder order)
            {
                Reset();
                _type = (int) EventType.TroopsOrder;
                _troopsOrder = order;
                _user = user;
            }

            public void Make(IFormState form)
            {
                Reset();
                _type = (int) EventType.Form;
                _form = form;
            }

            public void Make(IPopupState popup)
            {
                Reset();
                _type = (int) EventType.Popup;
                _popup = popup;
            }

            /// <summary>
            /// Forms-chain event; _enabled holds whether a chain is open.
            /// </summary>
            public void Make(bool opened)
            {
                Reset();
                _type = (int) EventType.FormsChain;
                _enabled = opened;
            }

            public void Make(bool opened, bool towersMode)
            {
                Reset();
                _type = (int) EventType.Map;
                _enabled = opened;
                _mapModeIsTowers = towersMode;
            }

            public void Make()
            {
                Reset();
                _type = (int) EventType.Scene;
            }

            public void MakeExplicitCall()
            {
                Reset();
                _type = (int) EventType.ExplicitCall;
            }

            public void MakeErrorState()
            {
                Reset();
                _type = (int) EventType.Error;
            }

            /// <summary>
            /// The initial event keeps the user guard passed in, and AppliesTo reads it while
            /// building snapshot facts.
            /// </summary>
            public void MakeInitial(UserReadGuard user)
            {
                Reset();
                _type = (int) EventType.Initial;
                _user = user;
            }

            /// <summary>
            /// For an initial event, tests the condition against each snapshot fact in turn and
            /// returns true on the first match. The facts are: moving units, A/B group, level,
            /// alliance membership, rank, whether any form is open and which one, each building,
            /// each technology type, the dragon's abilities, finished wizards, the technology being
            /// discovered, completed fluent quests and opened quests. Other event types from 0 up
            /// to Error are tested once with GetConditionValues. After Reset (_type -1) it returns
            /// false.
            /// </summary>
            public bool AppliesTo(WizardCondition condition)
            {
                if (_type == (int) EventType.Initial)
                {
                    if (condition.IsApplies(GetInitialValuesForUnits()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValuesForABTest()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValuesForUserLevel()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValuesForAllicneMembership()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValuesForUserRank()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValues()))
                    {
                        return true;
                    }

                    if (condition.IsApplies(GetInitialValuesForConcreteForm()))
                    {
                        return true;
                    }

                    foreach (SceneObject sc in _user.Sector.Buildings)
                    {
                        if (condition.IsApplies(GetValues(sc)))
                        {
                            return true;
                        }

                        if (condition.IsApplies(GetInitialValuesForLockedBuildings(sc)))
                        {
                            return true;
                        }
                    }

                    // Every TechnologyTypeId value is tested, including those the user lacks; a
                    // missing technology reports level 0.
                    foreach (TechnologyTypeId te in Enum.GetValues(typeof (TechnologyTypeId)))
                    {
                        if (condition.IsApplies(GetValues(te)))
                        {
                            return true;
                        }
                    }

                    // Only abilities the dragon actually has are tested.
                    foreach (AbilityType t in StaticData.Current.DragonAbilitiesData.AbilityTypes)
                    {
                        Ability ability = _user.Dragon.GetAbility(t.Id);

                        if (ability != null && condition.IsApplies(GetValues(ability)))
                        {
                            return true;
                        }
                    }

                    if (_user.RawGameData.QuestData != null && _user.RawGameData.QuestData.WizardData != null)
                    {
                        foreach (int w in _user.RawGameData.QuestData.WizardData.CompletedWizards)
                        {
                            if (condition.IsApplies(GetInitialValuesForFinishedWizards(w)))
                            {
                                return true;
                            }
                        }
                    }

                    if (_user.Technologies.DiscoveringTechnology != null)
                    {
                        if (condition.IsApplies(GetValues(_user.Technologies.DiscoveringTechnology)))
                        {
                            return true;
                        }
                    }

                    foreach (int q in _user.Quests.CompletedFluentQuests)
                    {
                        // Completed fluent quest ids are offset by 200000 and reported as HasQuest
                        // with state Completed.
                        if (condition.IsApplies(GetInitialValues(q + 200000)))
                        {
                            return true;
                        }
                    }

                    foreach (QuestState q in _user.Quests.OpenedStates)
                    {
                        if (condition.IsApplies(GetInitialValues(q)))
                        {
                            return true;
                        }
                    }
                }
                else if (_type >= 0 && _type <= (int) EventType.Error)
                {
                    // Every type other than Initial has a case in GetConditionValues, so its null
                    // return is not reached from here.
                    return condition.IsApplies(GetConditionValues());
                }

                return false;
            }

            /// <summary>
            /// Clears the type, the references and the cache. _enabled and _mapModeIsTowers are
            /// left as they are and are overwritten by the next Make that uses them.
            /// </summary>
            public void Reset()
            {
                _type = -1;
                _user = null;
                _sceneObject = null;
                _quest = null;
                _troopsOrder = null;
                _form = null;
                _popup = null;
                _statesCache.Clear();
            }

            private IEnumerable<int> GetConditionValues()
            {
                switch (_type)
                {
                    case (int) EventType.SceneObject:
                        return GetValues(_sceneObject);
                    case (int) EventType.Quest:
                        return GetValues(_quest);
                    case (int) EventType.Form:
                        return GetValues(_form);
                    case (int) EventType.Popup:
                        return GetValues(_popup);
                    case (int) EventType.ExplicitCall:
                        return GetValuesForExplicitCall();
                    case (int) EventType.FormsChain:
                        return GetValuesForFormChain();
                    case (int) EventType.Map:
                        return GetValuesForMap();
                    case (int) EventType.Scene:
                        return GetSceneValues();
                    case (int) EventType.TroopsOrder:
                        return GetValuesForTroopsOrder();
                    case (int) EventType.Error:
                        return GetValuesForErrorState();
                }

                return null;
            }

            /// <summary>
            /// Technology fact: [code, type id, level]. A missing technology gives level 0 and
            /// SceneObjectConstructed; one in progress gives SceneObjectConstructionStarted.
            /// Example: type 3 at level 2, not in progress, gives [SceneObjectConstructed, 3, 2].
            /// </summary>
            private IEnumerable<int> GetValues(TechnologyTypeId te)
            {
                _statesCache.Clear();

                SceneObject so = _user.Technologies.Get().FirstOrDefault(t => t.TypeId == (int) te);

                int lvl = so == null ? 0 : so.Level;
                bool constructed = so != null && so.InProgress;

                _statesCache.Add(constructed ? (int) ConditionType.SceneObjectConstructionStarted : (int) ConditionType.SceneObjectConstructed);
                _statesCache.Add((int) te);
                _statesCache.Add(lvl);

                return _statesCache;
            }

            /// <summary>
            /// Dragon ability fact, laid out like a technology: [code, ability type id,
            /// construction level].
            /// </summary>
            private IEnumerable<int> GetValues(Ability ability)
            {
                _statesCache.Clear();
                _statesCache.Add(ability.ConstructionInfo.IsInProgress
                    ? (int) ConditionType.SceneObjectConstructionStarted
                    : (int) ConditionType.SceneObjectConstructed);
                _statesCache.Add(ability.TypeId);
                _statesCache.Add(ability.ConstructionInfo.Level);

                return _statesCache;
            }

            /// <summary>
            /// Building fact: [code, type id, level]. For example, a finished building of type 12
            /// at level 3 gives [SceneObjectConstructed, 12, 3].
            /// </summary>
            private IEnumerable<int> GetValues(SceneObject so)
            {
                _statesCache.Clear();
                _statesCache.Add(so.ConstructionInfo.IsInProgress
                    ? (int) ConditionType.SceneObjectConstructionStarted
                    : (int) ConditionType.SceneObjectConstructed);
                _statesCache.Add(so.TypeId);
                _statesCache.Add(so.Level);

                return _statesCache;
            }

            /// <summary>
            /// Form fact: [FormOpened or FormClosed, form type]. Only for an opened form with a
            /// matching context state, form-specific data follows, for example: quest prototype id,
            /// technology type, building type and level, shop slot kind (-1 if not in static data),
            /// unit type, selected tab, or 1/0 for a dynamic mine.
            /// </summary>
            private IEnumerable<int> GetValues(IFormState fs)
            {
                _statesCache.Clear();

                _statesCache.Add(fs.IsOpened ? (int) ConditionType.FormOpened : (int) ConditionType.FormClosed);
                _statesCache.Add((int) fs.Type);

                if (fs.IsOpened)
                {
                    switch (fs.Type)
                    {
                        case FormType.QuestInfoForm:
                            QuestInfoContext.State q = fs.CurrentContextState as QuestInfoContext.State;

                            if (q != null)
                            {
                                // Takes its own user read guard, since form events carry no user.
                                using (UserReadGuard u = AppModel.ReadUser())
                                {
                                    if (!q.QuestState.IsNull)
                                    {
                                        _statesCache.Add(q.QuestState.Get(u).PrototypeId);
                                    }
                                }
                            }

                            break;
                        case FormType.TechInfoForm:
                            TechInfoContext.State te = fs.CurrentContextState as TechInfoContext.State;

                            if (te != null)
                            {
                                using (UserReadGuard u = AppModel.ReadUser())
                                {
                                    _statesCache.Add(te.SceneObjectRef.Get(u).TypeId);
                                }
                            }

                            break;
                        case FormType.BuildingInfoForm:
                            BuildingInfoContext.State s = fs.CurrentContextState as BuildingInfoContext.State;

                            if (s != null)
                            {
                                using (UserReadGuard u = AppModel.ReadUser())
                                {
                                    SceneObject so = s.ObjectRef.Get(u);

                                    _statesCache.Add(so.TypeId);
                                    _statesCache.Add(so.Level);
                                }
                            }

                            break;
                        case FormType.BuildingShopForm:
                            BuildingShopContext.State bsState = fs.CurrentContextState as BuildingShopContext.State;

                            if (bsState != null)
                            {
                                SlotInfo slt = StaticData.Current.SlotData.Slots.Find(slot => slot.Id == bsState.SlotId);

                                _statesCache.Add(slt == null ? -1 : (int) slt.KindId);
                            }

                            break;
                        case FormType.UnitInfoForm:
                            UnitInfoContext.State unState = fs.CurrentContextState as UnitInfoContext.State;

                            if (unState != null && unState.UnitType != null)
                            {
                                _statesCache.Add(unState.UnitType.Id);
                            }

                            break;
                        case FormType.CurrentUserInfoForm:
                            UserInfoBaseContext.State ui = fs.CurrentContextState as UserInfoBaseContext.State;

                            if (ui != null)
                            {
                                _statesCache.Add((int)ui.TabToOpen);
                            }

                            break;
                        case FormType.VipStatusForm:
                            VipStatusContext.State vi = fs.CurrentContextState as VipStatusContext.State;

                            if (vi != null)
                            {
                                _statesCache.Add((int)vi.TabToOpen);
                            }

                            break;
                        case FormType.RadarForm:
                            RadarContext.State radar = fs.CurrentContextState as RadarContext.State;

                            if (radar != null)
                            {
                                _statesCache.Add((int)radar.TabToOpen);
                            }

                            break;
                        case FormType.TroopsSendingForm:
                            TroopsSendingContext.State ts = fs.CurrentContextState as TroopsSendingContext.State;

                            if (ts != null)
                            {
                                _statesCache.Add(ts.MineInfo.IsDynamicMine ? True : False);
                            }

                            break;
                    }
                }

                return _statesCache;
            }

            /// <summary>
            /// Popup fact: [PopupOpened or PopupClosed, popup type].
            /// </summary>
            private IEnumerable<int> GetValues(IPopupState ps)
            {
                _statesCache.Clear();

                _statesCache.Add(ps.IsOpened ? (int) ConditionType.PopupOpened : (int) ConditionType.PopupClosed);
                _statesCache.Add((int) ps.Type);

                return _statesCache;
            }

            /// <summary>
            /// Quest fact. If the quest id is among the completed fluent quests, the code is
            /// HasOpenedForm. Otherwise it is QuestCompleted when the state is neither default nor
            /// InProgress, and QuestOpened when it is. The prototype id follows.
            /// </summary>
            private IEnumerable<int> GetValues(QuestState qs)
            {
                _statesCache.Clear();

                bool completedQuestFluent = false;

                foreach (int qCompleted in _user.Quests.CompletedFluentQuests)
                {
                    if (qCompleted == qs.QuestId)
                    {
                        completedQuestFluent = true;
                    }
                }

                if (completedQuestFluent)
                {
                    _statesCache.Add((int) ConditionType.HasOpenedForm);
                }
                else
                {
                    _statesCache.Add(qs.StateId != default(QuestStateId) && qs.StateId != QuestStateId.InProgress
                        ? (int) ConditionType.QuestCompleted
                        : (int) ConditionType.QuestOpened);
                }

                _statesCache.Add(qs.PrototypeId);

                return _statesCache;
            }

            private IEnumerable<int> GetValuesForExplicitCall()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.ExplicitCall);

                return _statesCache;
            }

            private IEnumerable<int> GetValuesForErrorState()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.ErrorOccurred);

                return _statesCache;
            }

            /// <summary>
            /// [FormsChainChanged, 1 when a chain is open, else 0].
            /// </summary>
            private IEnumerable<int> GetValuesForFormChain()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.FormsChainChanged);
                _statesCache.Add(_enabled ? True : False);

                return _statesCache;
            }

            /// <summary>
            /// [MapStateChanged, 1 when the map is open, 1 when in towers mode], with 0 where
            /// false.
            /// </summary>
            private IEnumerable<int> GetValuesForMap()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.MapStateChanged);
                _statesCache.Add(_enabled ? True : False);
                _statesCache.Add(_mapModeIsTowers ? True : False);

                return _statesCache;
            }

            /// <summary>
            /// Troop order fact: [TroopsQueueChanged, type id, 1 when the order has no construction
            /// finish time, else 0].
            /// </summary>
            private IEnumerable<int> GetValuesForTroopsOrder()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.TroopsQueueChanged);
                _statesCache.Add(_troopsOrder.TypeId);
                _statesCache.Add(_troopsOrder.ConstructionInfo.ConstructionFinishTime == null ? True : False);

                return _statesCache;
            }

            /// <summary>
            /// [HasOpenedForm, 1 if any form is current, else 0].
            /// </summary>
            private IEnumerable<int> GetInitialValues()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasOpenedForm);
                _statesCache.Add(AppViewModel.Forms.CurrentForm == null ? False : True);
                return _statesCache;
            }

            /// <summary>
            /// [SceneLoaded, current scene id], read at evaluation time.
            /// </summary>
            private IEnumerable<int> GetSceneValues()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.SceneLoaded);
                _statesCache.Add((int) AppViewModel.AppView.CurrentScene);
                return _statesCache;
            }

            private IEnumerable<int> GetInitialValuesForFinishedWizards(int id)
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasFinishedWizard);
                _statesCache.Add(id);
                return _statesCache;
            }

            /// <summary>
            /// [HasABTest, 1 when the user is in the ElvesUnityWizard group, else 0].
            /// </summary>
            private IEnumerable<int> GetInitialValuesForABTest()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasABTest);
                _statesCache.Add(AppModel.AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard) ? True : False);

                return _statesCache;
            }

            /// <summary>
            /// Opened quest: [HasQuest, prototype id, state id]. GetInitialValues(int) uses the
            /// same layout with the state fixed to Completed.
            /// </summary>
            private IEnumerable<int> GetInitialValues(QuestState qs)
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasQuest);
                _statesCache.Add(qs.PrototypeId);
                _statesCache.Add((int) qs.StateId);

                return _statesCache;
            }

            private IEnumerable<int> GetInitialValues(int completedQuestPrototypeId)
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasQuest);
                _statesCache.Add(completedQuestPrototypeId);
                _statesCache.Add((int) QuestStateId.Completed);

                return _statesCache;
            }

            /// <summary>
            /// [BuildingLockedByLevel, type id, 1 when the building's buyable status is
            /// LowUserLevel, else 0].
            /// </summary>
            private IEnumerable<int> GetInitialValuesForLockedBuildings(SceneObject sceneObject)
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.BuildingLockedByLevel);
                _statesCache.Add(sceneObject.TypeId);
                _statesCache.Add(sceneObject.Buyable.Status == BuyableStatus.LowUserLevel ? True : False);

                return _statesCache;
            }

            private IEnumerable<int> GetInitialValuesForAllicneMembership()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.UserInAlliance);
                _statesCache.Add(_user.Alliance.HasAlliance ? True : False);

                return _statesCache;
            }

            private IEnumerable<int> GetInitialValuesForUserLevel()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.UserHasLevel);
                _statesCache.Add(_user.Experience.Level);

                return _statesCache;
            }

            /// <summary>
            /// [UserHasRank, rank id], with -1 as the rank when the user has no alliance.
            /// </summary>
            private IEnumerable<int> GetInitialValuesForUserRank()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.UserHasRank);

                var hasRank = _user.Alliance.HasAlliance;

                _statesCache.Add(hasRank ? (int)_user.Alliance.CurrentMember.RankId : -1);

                return _statesCache;
            }

            /// <summary>
            /// [HasConcreteOpenedForm, current form type], using FormType.None when no form is
            /// open.
            /// </summary>
            private IEnumerable<int> GetInitialValuesForConcreteForm()
            {
                _statesCache.Clear();
                _statesCache.Add((int) ConditionType.HasConcreteOpenedForm);

                FormType currentFormType = AppViewModel.Forms.CurrentForm == null
                    ? FormType.None
                    : AppViewModel.Forms.CurrentForm.Type;

                _statesCache.Add((int) currentFormType);

                return _statesCache;
            }

            /// <summary>
            /// [HasMovingUnits, 1 when GetMovingAttacksCount is positive, else 0].
            /// </summary>
            private IEnumerable<int> GetInitialValuesForUnits()
            {
                _statesCache.Clear();
                _statesCache.Add((int)ConditionType.HasMovingUnits);
                _statesCache.Add(_user.Units.GetMovingAttacksCount() > 0 ? True : False);

                return _statesCache;
            }

            /// <summary>
            /// Error must stay the last member, because AppliesTo accepts only types up to Error.
            /// </summary>
            private enum EventType
            {
                SceneObject,
                Quest,
                Form,
                Popup,
                Initial,
                ExplicitCall,
                FormsChain,
                Map,
                Scene,
                TroopsOrder,
                Error,
            }

            /// <summary>
            /// Members are emitted as their integer positions, the first element of every value
            /// list. Inserting or reordering members changes what every WizardCondition receives.
            /// </summary>
            private enum ConditionType
            {
                SceneObjectConstructed,
                SceneObjectConstructionStarted,

                FormOpened,
                FormClosed,

                PopupOpened,
                PopupClosed,

                QuestOpened,
                QuestCompleted,

                HasQuest,

                ExplicitCall,

                MapStateChanged,

                FormsChainChanged,

                HasOpenedForm,

                SceneLoaded,

                HasFinishedWizard,

                HasABTest,

                BuildingLockedByLevel,

                UserInAlliance,

                UserHasLevel,
                UserHasRank,

                HasConcreteOpenedForm,

                TroopsQueueChanged,

                ErrorOccurred,

                HasMovingUnits,
            }

        }
    }
}
