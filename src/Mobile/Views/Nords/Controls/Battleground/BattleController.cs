/*
 * Runs a battle replay scene from data built by a BattleContext. It loads the unit, hero and extra
 * prefabs the battle needs, then builds one SubBattleController per sub-battle, places both
 * armies, schedules each unit's actions and starts playback. Start waits a configured delay and
 * calls Execute, and the context's OnPlay event calls Execute again for a replay; Execute clears
 * the previous run first. Prefabs come from Resources or asset bundles, and names still loading
 * sit in a pending list that every load callback rechecks, so InitAndPlay runs when that list
 * empties. Sub-battles report finish, fatality and stat changes back here, and once every one has
 * finished the result popup or header, finish buttons and troop counts are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Bundles;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using CharacterInfo = Assets.Core.Model.Gameplay.Static.Data.CharacterInfo;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
    public class BattleController : MonoBehaviour
    {
        #region Constants

        private const string BattlesGameObjectName = "Battles";
        /// <summary>
        /// Format string for each sub-battle's child object; {0} is the sub-battle's index in
        /// Context.SubBattles.
        /// </summary>
        private const string SubBattleGameObjectName = "SubBattle_{0}";

        #endregion

        #region Properties

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public BattleView BattleView;
        public BattleHeroesController HeroesController;
        public BattlegroundPoints PositionPoints;
        public UiBattleConfig UiConfig;
        public BattleViewParameters ViewParameters;

        /// <summary>
        /// Format string passed to Resources.Load with the base unit id as {0}.
        /// </summary>
        public string UnitsPrefabsDirectoryPath;
        /// <summary>
        /// Unit prefabs are matched by this name with the base unit id filled in. The match ignores
        /// case, and the lowercased result is also the bundle asset name.
        /// </summary>
        public string UnitPrefabNameTemplate = "U_{0}";
        /// <summary>
        /// Extra bundle object names that must be loaded before the battle can play; they are
        /// lowercased before lookup.
        /// </summary>
        public List<string> RequiredGameObjects = new List<string>();

        public ModuleLoader BGModuleLoaders;

        /// <summary>
        /// Rebuilt by InitSubBattles; its Count is the number of OnFinish calls needed before the
        /// battle counts as finished.
        /// </summary>
        private List<SubBattleController> _subBattles = new List<SubBattleController>();

        private GameObject _battlesGameObject;
        /// <summary>
        /// Unit objects of the attacking and defending sides. LeftArmy and RightArmy map onto these
        /// by which side the player is on.
        /// </summary>
        private readonly List<GameObject> _attackerArmy = new List<GameObject>();
        private readonly List<GameObject> _defenderArmy = new List<GameObject>();

        /// <summary>
        /// Prefabs found so far, used as a cache by GetUnitPrefab. Clear does not empty it, so a
        /// replay reuses what was already loaded.
        /// </summary>
        private readonly List<GameObject> _loadedUnitsPrefabs = new List<GameObject>();
        /// <summary>
        /// Lowercased names still awaited from bundles, plus the module loader's bundle name. The
        /// battle starts only when this is empty.
        /// </summary>
        private readonly List<string> _loadingPrefabsList = new List<string>();
        /// <summary>
        /// Hero prefab names whose load error arrived while the name was not pending. A later
        /// resource check consumes the entry instead of queueing the name again.
        /// </summary>
        private readonly List<string> _errorPrefabsList = new List<string>();

        /// <summary>
        /// Number of sub-battles that have raised OnFinish; compared with _subBattles.Count.
        /// </summary>
        private int _finishCounter;

        /// <summary>
        /// The player's own side is always drawn on the left: the attacker army when the player
        /// attacked, otherwise the defender army.
        /// </summary>
        private List<GameObject> LeftArmy
        {
            get
            {
                return Context.YouIsAttacker ? _attackerArmy : _defenderArmy;
            }
        }

        private List<GameObject> RightArmy
        {
            get
            {
                return Context.YouIsAttacker ? _defenderArmy : _attackerArmy;
            }
        }

        private BattleContext Context
        {
            get
            {
                return BattleView.Context;
            }
        }

        public event Action OnBattleFinished;

        #endregion

        #region Methods

        /// <summary>
        /// Runs as a coroutine. The module-loaded handler is attached before Execute so a
        /// background module load finishing during the resource check is still seen. OnPlay is
        /// attached after the first run so later replays re-run Execute.
        /// </summary>
        public IEnumerator Start()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBattleReport);
            }

            yield return new WaitForSeconds(UiConfig.BattleStartingDelay);

            BGModuleLoaders.ModuleLoaded += OnBGSceneLoaded;
            Execute();
            Context.OnPlay += Execute;
        }

        /// <summary>
        /// Detaches the two handlers Start attached so the context and module loader stop calling
        /// into a destroyed object.
        /// </summary>
        protected void OnDestroy()
        {
            Context.OnPlay -= Execute;
            BGModuleLoaders.ModuleLoaded -= OnBGSceneLoaded;
        }

        /// <summary>
        /// Starts or restarts a battle. Clear also detaches CloseBattleground, so attaching it
        /// again here leaves one handler per run. InitHeroes gives character data to
        /// HeroesController before the resource check reads HeroesController.RequiredPrefabs.
        /// </summary>
        public void Execute()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Clear();
            Context.CreateBattleData(ViewParameters.MaxUnitsPerSide, ViewParameters.MaxUnitPerEnemy, ViewParameters.MaxHalfRounds, 
                ViewParameters.TotalFatalityEnemiesMinCount, ViewParameters.SimpleFatalityChance, ViewParameters.SimpleFatalityFactor);

            Context.OnBackToMainSceneEvent += CloseBattleground;

            InitHeroes();

            CheckResourcesAndPlay();
        }

        /// <summary>
        /// The total is fixed before loading begins so the progress bar has a stable denominator.
        /// With nothing pending the battle plays at once. Otherwise the coroutine only reports
        /// progress, and the start comes from CheckFinishLoading when the last callback empties the
        /// pending list.
        /// </summary>
        private void CheckResourcesAndPlay()
        {
            CheckUnitsResources();
            CheckRaidHeroesResources();
            CheckAdditionalResources();

            _totalWaitingPrefabsCount = _loadingPrefabsList.Count;
            if (_loadingPrefabsList.Count == 0)
            {
                InitAndPlay();
            }
            else
            {
                StartCoroutine(LoadingCoroutine());
            }
        }

        /// <summary>
        /// The union drops repeated configs. Mutant ids map to their base unit id, so several
        /// mutants share one prefab and one pending entry. A unit already cached or already pending
        /// is skipped. Otherwise Resources is tried first and then bundles. A prefab found at once
        /// is cached, and a missing one is queued by its lowercased name.
        /// </summary>
        private void CheckUnitsResources()
        {
            foreach (var unitId in Context.AttackerConfigs.Union(Context.DefenderConfigs).Select(config => config.Id))
            {
                var baseUnitId = MutantsToBaseUnitsIds.GetBaseUnitId(unitId);
                var prefab = GetUnitPrefab(baseUnitId);
                
                if (prefab != null)
                {
                    continue;
                }

                var prefabName = string.Format(UnitPrefabNameTemplate, baseUnitId).ToLower();
                if (_loadingPrefabsList.Contains(prefabName))
                {
                    continue;
                }

                // The Resources path and the bundle name both use the base id, so a mutant loads
                // the shared base model.
                prefab = Resources.Load(string.Format(UnitsPrefabsDirectoryPath, baseUnitId)) as GameObject;
                if (!prefab)
                {
                    prefab = AppView.Bundles.GetOrWaitGameObject(prefabName, onLoaded: OnResourcesLoaded, onError: OnError);
                }

                if (prefab)
                {
                    _loadedUnitsPrefabs.Add(prefab);
                }
                else
                {
                    // If a load error for this name was already recorded, that entry is consumed
                    // and the name is not queued, so the battle does not wait on a load that has
                    // already failed.
                    if (!_loadingPrefabsList.Contains(prefabName))
                    {
                        if (!_errorPrefabsList.Contains(prefabName))
                        {
                            _loadingPrefabsList.Add(prefabName);
                        }
                        else
                        {
                            _errorPrefabsList.Remove(prefabName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the unit check, for hero prefabs named by HeroesController. Errors go to
        /// OnHeroLoadingError, which lets the battle go on without that hero.
        /// </summary>
        private void CheckRaidHeroesResources()
        {
            foreach (var heroPrefab in HeroesController.RequiredPrefabs)
            {
                var prefabName = heroPrefab.ToLower();
                if (_loadingPrefabsList.Contains(prefabName))
                {
                    continue;
                }

                var prefab = Resources.Load(string.Format(HeroesController.PrefabsPathTemplate, prefabName)) as GameObject;
                if (!prefab)
                {
                    prefab = AppView.Bundles.GetOrWaitGameObject(prefabName, onLoaded: OnResourcesLoaded, onError: OnHeroLoadingError);
                }

                if (!prefab && !_loadingPrefabsList.Contains(prefabName))
                {
                    if (!_errorPrefabsList.Contains(prefabName))
                    {
                        _loadingPrefabsList.Add(prefabName);
                    }
                    else
                    {
                        _errorPrefabsList.Remove(prefabName);
                    }
                }
            }
        }

        /// <summary>
        /// Extra objects are looked up only in bundles. The module loader's bundle is queued when
        /// it has no instance yet; OnBGSceneLoaded removes it.
        /// </summary>
        private void CheckAdditionalResources()
        {
            foreach (var additionalListName in RequiredGameObjects)
            {
                var listName = additionalListName.ToLower();
                var prefab = AppView.Bundles.GetOrWaitGameObject(listName, onLoaded: OnResourcesLoaded, onError: OnError);
                if (!prefab && !_loadingPrefabsList.Contains(listName))
                {
                    if (!_errorPrefabsList.Contains(listName))
                    {
                        _loadingPrefabsList.Add(listName);
                    }
                    else
                    {
                        _errorPrefabsList.Remove(listName);
                    }
                }
            }

            if (!BGModuleLoaders.Instance)
            {
                _loadingPrefabsList.Add(BGModuleLoaders.BundleObjectName);
            }
        }
        
        /// <summary>
        /// True while the bundle being processed holds at least one pending asset. It is recomputed
        /// only when the processing bundle's name changes.
        /// </summary>
        private bool _requiredBundleIsLoading; 
        private string _lastLoadingBundle = string.Empty;
        private int _totalWaitingPrefabsCount;
        /// <summary>
        /// Polls once per frame until the pending list is empty and publishes the progress text and
        /// value. Progress is 100 times the share of prefabs already loaded, plus the current
        /// bundle's progress split over the total. With 4 waiting and 1 left, the base is 75, and a
        /// bundle progress of 40 adds 10 for 85. Unrelated bundles add nothing.
        /// </summary>
        private IEnumerator LoadingCoroutine()
        {
            while (_loadingPrefabsList.Count > 0)
            {
                if (AppView.Bundles.Processing != null)
                {
                    var bundle = AppView.Bundles.Processing.Bundle;
                    if (bundle == null)
                    {
                        _requiredBundleIsLoading = false;
                    }
                    else if (bundle.Name != _lastLoadingBundle)
                    {
                        _requiredBundleIsLoading = _loadingPrefabsList.FirstOrDefault(s => bundle.Assets.Exists(asset => string.Equals(asset.Name, s))) != null;
                        _lastLoadingBundle = bundle.Name;
                    }

                    var perPrefabProgress = _requiredBundleIsLoading ? AppView.Bundles.CurrentProgress / _totalWaitingPrefabsCount : 0;
                    var progress = 100f * ((_totalWaitingPrefabsCount - _loadingPrefabsList.Count) / (float)  _totalWaitingPrefabsCount) + perPrefabProgress;
                    Context.LoadingString.Set(string.Format(Localizer.Instance.Localize("battleground-loading-downloading"), (int) progress));
                    Context.Progress.Set(progress);
                }

                yield return null;
            }

            Context.LoadingString.SetLocalizedValue("forms-battleground-loading");
            Context.Progress.Set(100f);
        }

        /// <summary>
        /// A failed unit or extra object cannot be replaced, so the whole battle is abandoned and
        /// the view returns to the main scene.
        /// </summary>
        private void OnError(string obj)
        {
            Log.Error(string.Format("Unit's prefab loading error: {0}", obj));
            Context.OnBackToMainScene();
        }

        /// <summary>
        /// A missing hero does not stop the battle. If the name was pending it is dropped and
        /// completion is rechecked through OnResourcesLoaded(null). If the error came before the
        /// name was queued, it is recorded so the check does not queue it.
        /// </summary>
        private void OnHeroLoadingError(string prefabName)
        {
            Log.Error(string.Format("Hero's prefab loading error: {0}", prefabName));

            if (_loadingPrefabsList.Remove(prefabName))
            {
                OnResourcesLoaded(null);
            }
            else
            {
                _errorPrefabsList.Add(prefabName);
            }
        }

        private void OnBGSceneLoaded()
        {
            _loadingPrefabsList.Remove(BGModuleLoaders.BundleObjectName);
            CheckFinishLoading();
        }

        /// <summary>
        /// Called after each load event; InitAndPlay runs when nothing is pending.
        /// </summary>
        private void CheckFinishLoading()
        {
            if (_loadingPrefabsList.Count > 0)
            {
                return;
            }

            InitAndPlay();
        }

        /// <summary>
        /// The loaded object's lowercased name must equal the pending entry for it to be removed.
        /// Hero and extra objects are also added to the unit cache. A null argument only triggers
        /// the completion check.
        /// </summary>
        private void OnResourcesLoaded(GameObject o)
        {
            if (o)
            {
                _loadedUnitsPrefabs.Add(o);
                _loadingPrefabsList.Remove(o.name.ToLower());
            }

            CheckFinishLoading();
        }

        /// <summary>
        /// Order matters here. Units must exist before they are placed, placed before target points
        /// are computed, and scheduled before playback. If any sub-battle fails to build, the
        /// battle returns to the main scene.
        /// </summary>
        private void InitAndPlay()
        {
            HeroesController.Instantiate();
            var subBattlesInited = InitSubBattles();

            if (subBattlesInited)
            {
                PlaceUnits();
                MakeSchedules();
                Play();
                FadeOutStartingUi();

                Context.LogStartBattle();
            }
            else
            {
                Context.OnBackToMainScene();
            }
        }
        
        /// <summary>
        /// Destroys the previous run's unit and container objects and resets lists, counters,
        /// finish UI and loading display, so Execute can run again on the same component.
        /// </summary>
        public void Clear()
        {
            foreach (var unit in _attackerArmy.Union(_defenderArmy))
            {
                DestroyObject(unit);
            }
            DestroyObject(_battlesGameObject);

            _attackerArmy.Clear();
            _defenderArmy.Clear();
            _subBattles.Clear();
            Context.OnBackToMainSceneEvent -= CloseBattleground;

            _finishCounter = 0;
            HideFinishUi();

            Context.LoadingString.SetLocalizedValue("forms-battleground-loading");
            Context.Progress.Set(100f);

            _loadingPrefabsList.Clear();
            _errorPrefabsList.Clear();
            _totalWaitingPrefabsCount = 0;
        }

        /// <summary>
        /// The left hero is the current user's character type. The right hero comes from the
        /// opponent's user note, or from a location's occupant when that occupant's note is known.
        /// For a raid location only its type id is passed. A null HeroesController skips hero
        /// setup.
        /// </summary>
        private void InitHeroes()
        {
            if (!HeroesController)
            {
                return;
            }

            CharacterInfo leftCharInfo;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                leftCharInfo = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == user.Character.CharacterTypeId);
            }

            CharacterInfo rightCharInfo = null;
            RaidLocationTypeId? locationTypeId = null;
            var note = Context.RightNote;
            if (note.UserNote != null)
            {
                rightCharInfo = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == note.UserNote.CharacterTypeId);
            } else if (note.LocationNote != null)
            {
                // For a location, the character is the occupant's, from the occupant's user note
                // when it is known.
                var occupant = note.LocationNote.OccupantUserId == null ? null : AppModel.UserNotes[note.LocationNote.OccupantUserId.Value];
                rightCharInfo = occupant == null ? null : StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == occupant.CharacterTypeId);
            } else if (note.RaidLocation != null)
            {
                locationTypeId = note.RaidLocation.TypeId;
            }

            HeroesController.InitRequiredPrefabsList(!Context.IsVictory, leftCharInfo, rightCharInfo, locationTypeId);
        }

        /// <summary>
        /// Creates a "Battles" container and one child object per sub-battle, each with a
        /// SubBattleController wired to this controller's finish, fatality and stats handlers. The
        /// right side is built only if the left succeeded. The first failure returns false, and
        /// objects made so far remain until the next Clear.
        /// </summary>
        public bool InitSubBattles()
        {
            _battlesGameObject = new GameObject(BattlesGameObjectName);
            _battlesGameObject.transform.parent = transform;
            _battlesGameObject.transform.localEulerAngles = Vector3.zero;

            _subBattles = new List<SubBattleController>();
            for (var battleIndex = 0; battleIndex < Context.SubBattles.Count; battleIndex++)
            {
                var subBattleObject = new GameObject(string.Format(SubBattleGameObjectName, battleIndex));
                subBattleObject.transform.parent = _battlesGameObject.transform;
                subBattleObject.transform.localEulerAngles = Vector3.zero;                

                var subBattle = subBattleObject.AddComponent<SubBattleController>();
                subBattle.YouIsAttacker = Context.YouIsAttacker;
                subBattle.OnFatality += OnFatality;
                subBattle.OnFinish += OnFinish;
                subBattle.OnRefreshUi += OnStatsChange;
                _subBattles.Add(subBattle);

                var leftInited = InstantiateUnits(subBattle, Context.SubBattles[battleIndex], false);
                var rightInited = leftInited && InstantiateUnits(subBattle, Context.SubBattles[battleIndex], true);
                if (!leftInited || !rightInited)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spreads each army evenly across the width of the corner rectangle, each unit at the
        /// middle of its slot. The left army stands on the top corner's z line and the right army
        /// on the bottom one. With a width of 10 and 4 units, the slots are 2.5 wide and the units
        /// stand at 1.25, 3.75, 6.25 and 8.75 from the left edge. An empty army leaves its loop
        /// with nothing to do.
        /// </summary>
        public void PlaceUnits()
        {
            var zone = PositionPoints.RightBottomCorner.transform.localPosition - PositionPoints.LeftTopCorner.transform.localPosition;
            var leftPosition = PositionPoints.LeftTopCorner.transform.localPosition.z;
            var rightPosition = PositionPoints.RightBottomCorner.transform.localPosition.z;
            var x = PositionPoints.LeftTopCorner.transform.localPosition.x;

            var leftOffset = zone.x / LeftArmy.Count;
            var rightOffset = zone.x / RightArmy.Count;

            for (var index = 0; index < LeftArmy.Count; index++)
            {
                LeftArmy[index].transform.localPosition = new Vector3(x + (index + 0.5f) * leftOffset, 0f, leftPosition);
            }

            for (var index = 0; index < RightArmy.Count; index++)
            {
                RightArmy[index].transform.localPosition = new Vector3(x + (index + 0.5f) * rightOffset, 0f, rightPosition);
            }

            foreach (var battle in _subBattles)
            {
                SetMoveTargetsPoints(battle, PositionPoints.LeftAttackPoint.transform.localPosition.z, PositionPoints.RightAttackPoint.transform.localPosition.z);
            }
        }

        /// <summary>
        /// The first unit whose config has Fatality gets a Fatality action. Under total fatality
        /// every other unit only prepares and then takes its losses: LosesOnAttack when it
        /// survives, TotalLoses when its losses equal its health. Otherwise all units prepare and
        /// then get the alternating half-round schedule. Controllers are subscribed and enemy lists
        /// set only after the schedules are built.
        /// </summary>
        private void MakeSchedules()
        {
            foreach (var subBattle in _subBattles)
            {
                //set fatality
                var fatalityUnit = subBattle.AttackerUnits.Union(subBattle.DefenderUnits).FirstOrDefault(unit => unit.Config.Fatality);
                if (fatalityUnit != null)
                {
                    fatalityUnit.Schedule.Add(UnitActions.Fatality);
                }

                //set fatalityLoses or usual loses
                if (Context.TotalFatality)
                {
                    foreach (var unit in subBattle.AttackerUnits.Union(subBattle.DefenderUnits).Where(unit => !unit.Config.Fatality))
                    {
                        unit.Schedule.Add(UnitActions.Preparation);
                        unit.Schedule.Add(unit.Config.Loses != unit.Config.Health ? UnitActions.LosesOnAttack : UnitActions.TotalLoses);
                    }
                }
                else
                {
                    foreach (var unit in subBattle.AttackerUnits)
                    {
                        unit.Schedule.Add(UnitActions.Preparation);
                    }
                    foreach (var unit in subBattle.DefenderUnits)
                    {
                        unit.Schedule.Add(UnitActions.Preparation);
                    }

                    SetMainSchedule(subBattle, false);
                    SetMainSchedule(subBattle, true);
                }

                subBattle.SubscribeAllControllers();
                subBattle.SetEnemiesList();
            }
        }

        public void Play()
        {
            foreach (var battle in _subBattles)
            {
                battle.InitAndPlay();
            }
        }

        /// <summary>
        /// Runs the ending only when every sub-battle has reported; earlier calls just count.
        /// </summary>
        private void OnFinish()
        {
            _finishCounter++;

            if (_finishCounter != _subBattles.Count)
            {
                return;
            }

            if (HeroesController)
            {
                HeroesController.PlayEnding();
            }

            StartCoroutine(OnFinishCoroutine());
        }

        /// <summary>
        /// Prizes are read from the battle's message. When prizes exist and this is not the first
        /// battle, the stats are hidden and the result popup opens, and ShowResultHeader waits for
        /// the popup to close. Finish buttons, troop counts and the finished event do not wait.
        /// </summary>
        private IEnumerator OnFinishCoroutine()
        {
            yield return new WaitForSeconds(UiConfig.ResultPopupDelay);

            var prizeExists = false;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var msg = BattlegroundResultPopupContext.GetMessage(user, BattleContext.MessageId);
                if (msg != null)
                {
                    var prize = BattleResultContext.GetTrophiesContexts(user, msg.Body).ToList();
                    prizeExists = prize.Count > 0;
                }

            }

            if (prizeExists && !Context.IsFirstBattle)
            {
                if (UiConfig.Stats)
                {
                    UiConfig.Stats.gameObject.SetActive(false);
                }

                AppViewModel.Popups.Open(PopupType.BattlegroundResultPopup,
                    new BattlegroundResultPopupContext.State
                    {
                        MessageId = BattleContext.MessageId, 
                        CloseCallback = ShowResultHeader
                    });
            }
            else
            {
                ShowResultHeader();
            }

            ShowFinishButtons();
            OnStatsChange();

            if (OnBattleFinished != null)
            {
                OnBattleFinished();
            }

            Context.LogFinishBattle();
        }

        /// <summary>
        /// The losing side of every sub-battle takes fatality damage: the right units when the
        /// player won, the left units otherwise. Units whose config has no positive loss in any
        /// round drop the rest of their schedule.
        /// </summary>
        private void OnFatality()
        {
            foreach (var subBattle in _subBattles)
            {
                var fatalityUnits = Context.IsVictory ? subBattle.RightUnits : subBattle.LeftUnits;

                foreach (var unit in fatalityUnits)
                {
                    unit.ExecuteFatalityDamage();

                    if (!unit.Config.RoundsLoses.Any(l => l > 0))
                    {
                        unit.Schedule.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Each pending name is unsubscribed from both the unit and the hero callback pairs, since
        /// it may belong to either kind of load. This stops late callbacks from starting a battle
        /// that is closing.
        /// </summary>
        private void CloseBattleground()
        {
            foreach (var prefabName in _loadingPrefabsList)
            {
                AppView.Bundles.UnsubscribeLoadingGameObject(prefabName, OnResourcesLoaded, OnError);
                AppView.Bundles.UnsubscribeLoadingGameObject(prefabName, null, OnHeroLoadingError);
            }
            
            FadeInStartingUi(CloseBattlegroundCallback);
        }

        private void CloseBattlegroundCallback()
        {
            if (UiConfig.BackButton)
            {
                UiConfig.BackButton.gameObject.SetActive(false);
            }

            Context.ToMainScene();
        }

        /// <summary>
        /// Looks up the cache by base unit id and prefab name, ignoring case. Null when the prefab
        /// has not been loaded.
        /// </summary>
        private GameObject GetUnitPrefab(int unitId)
        {
            var prefabId = MutantsToBaseUnitsIds.GetBaseUnitId(unitId);
            return _loadedUnitsPrefabs.FirstOrDefault(o => o.name.Equals(string.Format(UnitPrefabNameTemplate, prefabId), StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Left units aim at the right attack line and right units at the left one. The attack
        /// lines are the z values passed in, and range is the distance between them.
        /// </summary>
        private void SetMoveTargetsPoints(SubBattleController battle, float left, float right)
        {
            var range = right - left;
            var firstUnit = battle.LeftUnits.Count > 1 ? battle.RightUnits[0] : battle.LeftUnits[0];
            var x = firstUnit.Unit.transform.parent.localPosition.x;

            for (var index = 0; index < battle.LeftUnits.Count; index++)
            {
                SetTargetPoint(battle.LeftUnits, index, range, new Vector3(x, 0f, right), false);
            }
            for (var index = 0; index < battle.RightUnits.Count; index++)
            {
                SetTargetPoint(battle.RightUnits, index, range, new Vector3(x, 0f, left), true);
            }
        }

        /// <summary>
        /// Spreads units over an arc of UnitPlacingAngle degrees around the target point, with
        /// radius equal to the attack range plus the unit's FrontRange, then converts it to world
        /// space. With the default 180 degrees and 3 units, each slice is 60 degrees and the units
        /// sit at 120, 180 and 240 degrees. At 180 the point moves back along z by the full radius,
        /// toward the unit's own side, and not sideways in x. The right side mirrors the z offset.
        /// </summary>
        private void SetTargetPoint(List<SubBattleController.ScheduledUnit> units, int index, float attackPointsRange, Vector3 targetPoint, bool isRight)
        {
            var unit = units[index];
            var targetRange = attackPointsRange + unit.Unit.FrontRange;
            var angle = ViewParameters.UnitPlacingAngle / units.Count;
            var degAngle = 90f + angle / 2f + angle * index + 180f - ViewParameters.UnitPlacingAngle;
            var currentAngle = Mathf.Deg2Rad * (degAngle);
            var z = targetRange * Mathf.Sin(currentAngle);
            var x = targetRange * Mathf.Cos(currentAngle);
            targetPoint.x = targetPoint.x - z;
            targetPoint.z = targetPoint.z + x * (isRight ? -1f : 1f);

            unit.Unit.MoveTarget = transform.TransformPoint(targetPoint);
        }

        /// <summary>
        /// Builds one side of a sub-battle. isRight differs from YouIsAttacker exactly when the
        /// side is the attacker. For example, when the player attacked, the left side (isRight
        /// false) uses the attacker configs. Each unit is cloned under this object, named by its
        /// config id, given its animation controller, config and full health counts, and then moved
        /// under the sub-battle. A missing prefab sends the view back to the main scene, and a
        /// missing controller only returns false.
        /// </summary>
        private bool InstantiateUnits(SubBattleController subBattle, BattleContext.SubBattleConfig subBattleConfig, bool isRight)
        {
            for (var unitIndex = 0; unitIndex < (isRight != Context.YouIsAttacker ? subBattleConfig.AttackerConfigs.Count : subBattleConfig.DefenderConfigs.Count); unitIndex++)
            {
                var config = (isRight != Context.YouIsAttacker ? subBattleConfig.AttackerConfigs : subBattleConfig.DefenderConfigs)[unitIndex];

                GameObject unitGameObject;
                var prefab = GetUnitPrefab(config.Id);

                if (prefab)
                {
                    unitGameObject = NGUITools.AddChild(gameObject, prefab, false);
                    (isRight ? RightArmy : LeftArmy).Add(unitGameObject);
                }
                else
                {
                    Log.Error("Unit prefab is null: " + config.Id);
                    Context.OnBackToMainScene();
                    return false;
                }

                unitGameObject.SetActive(true);
                unitGameObject.name = config.Id.ToString();

                var controllers = unitGameObject.GetComponentsInChildren<BattleUnitAnimationController>(true);
                var unitAnimationController = controllers != null && controllers.Length > 0 ? controllers[0] : null;
                if (!unitAnimationController)
                {
                    Log.Error("Missing BattleUnitAnimationController on " + unitGameObject.name, null, unitGameObject);
                    return false;
                }

                unitAnimationController.Config = config;
                unitAnimationController.ResetUi(isRight);

                var scheduledUnit = new SubBattleController.ScheduledUnit
                                        {
                                            Unit = unitAnimationController,
                                            Config = config
                                        };

                scheduledUnit.Unit.InitCount = config.Health;
                scheduledUnit.Unit.CurrentCount = config.Health;
                scheduledUnit.Unit.DeadCount = 0;

                if (!isRight)
                {
                    subBattle.LeftUnits.Add(scheduledUnit);
                }
                else
                {
                    subBattle.RightUnits.Add(scheduledUnit);
                }

                unitGameObject.transform.parent = subBattle.transform;
            }

            return true;
        }

        /// <summary>
        /// For each half round up to the unit's own HalfRounds, a striking unit gets one MakeLoses
        /// per enemy still fighting in that half round. For example, enemies with HalfRounds 3 and
        /// 1 give one entry at index 2.
        /// </summary>
        private void SetMainSchedule(SubBattleController subBattle, bool isDefender)
        {
            var scheduledUnits = isDefender ? subBattle.DefenderUnits : subBattle.AttackerUnits;
            var enemyScheduledUnits = isDefender ? subBattle.AttackerUnits : subBattle.DefenderUnits;

            for (var unitIndex = 0; unitIndex < scheduledUnits.Count; unitIndex++)
            {
                var schedule = scheduledUnits[unitIndex].Schedule;
                var config = scheduledUnits[unitIndex].Config;

                for (var halfRoundIndex = 0; halfRoundIndex < config.HalfRounds; halfRoundIndex++)
                {
                    // Half rounds alternate: defenders strike on even ones and attackers on odd
                    // ones. On its enemy's half round a unit waits to take losses.
                    if (halfRoundIndex % 2 == (isDefender ? 1 : 0))
                    {
                        schedule.Add(UnitActions.NeedMakeLoses);
                    }
                    else
                    {
                        schedule.AddRange(enemyScheduledUnits.
                            Where(unit => unit.Config.HalfRounds > halfRoundIndex)
                            .Select(unit => UnitActions.MakeLoses));

                        // A unit that loses its whole health ends its last striking half round
                        // with EndRoundFromStaying instead of its final MakeLoses.
                        if (schedule.Count > 0 && 
                            schedule[schedule.Count - 1] == UnitActions.MakeLoses &&
                            halfRoundIndex == config.HalfRounds - 1 &&
                            config.Loses == config.Health)
                        {
                            schedule[schedule.Count - 1] = UnitActions.EndRoundFromStaying;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the result and stats, hides the dummy, and shows losses on every unit that has a
        /// UI. It runs either directly or as the result popup's close callback.
        /// </summary>
        private void ShowResultHeader()
        {
            if (UiConfig.ResultBig)
            {
                UiConfig.ResultBig.gameObject.SetActive(true);
            }
            if (UiConfig.Stats)
            {
                UiConfig.Stats.gameObject.SetActive(true);
            }
            if (UiConfig.Dummy)
            {
                UiConfig.Dummy.gameObject.SetActive(false);
            }

            var units = _subBattles.SelectMany(controller => controller.AttackerUnits.Union(controller.DefenderUnits)).Where((unit, i) => unit.Unit.Ui);
            foreach (var unit in units.Select(unit => unit.Unit))
            {
                unit.Ui.ShowLoses();
            }
        }

        private void ShowFinishButtons()
        {
            if (UiConfig.RepeatButton)
            {
                UiConfig.RepeatButton.gameObject.SetActive(true);
            }

            // The hospital button is shown only when the battle caused losses and is not the first
            // battle.
            if (UiConfig.HospitalButton && !Context.IsLoseless && !Context.IsFirstBattle)
            {
                UiConfig.HospitalButton.gameObject.SetActive(true);
            }
        }

        private void HideFinishUi()
        {
            if (UiConfig.ResultBig)
            {
                UiConfig.ResultBig.gameObject.SetActive(false);
            }
            if (UiConfig.Dummy)
            {
                UiConfig.Dummy.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the in-battle UI and fades the shade from opaque to clear. With a duration of zero
        /// or less it hides the shade at once.
        /// </summary>
        private void FadeOutStartingUi()
        {
            if (UiConfig.BackButton)
            {
                UiConfig.BackButton.gameObject.SetActive(true);
            }
            if (UiConfig.Stats)
            {
                UiConfig.Stats.gameObject.SetActive(true);
            }
            if (UiConfig.CancelButton)
            {
                UiConfig.CancelButton.gameObject.SetActive(false);
            }

            if (!UiConfig.Shade)
            {
                return;
            }

            UiConfig.Shade.gameObject.SetActive(true);
            UiConfig.Shade.color = new Color(UiConfig.Shade.color.r, UiConfig.Shade.color.g, UiConfig.Shade.color.b, 1f);
            if (UiConfig.FadeOutDuration > 0f)
            {
                var twaen = TweenAlpha.Begin(UiConfig.Shade.gameObject, UiConfig.FadeOutDuration, 0f);
                twaen.SetOnFinished(() => UiConfig.Shade.gameObject.SetActive(false));
            }
            else
            {
                UiConfig.Shade.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fades the shade to opaque and then runs the callback. With a duration of zero or less
        /// the callback runs at once.
        /// </summary>
        private void FadeInStartingUi(Action callback)
        {
            // Without a shade the callback runs at once, with no fade.
            if (!UiConfig.Shade)
            {
                callback();
                return;
            }

            if (UiConfig.CancelButton)
            {
                UiConfig.CancelButton.gameObject.SetActive(false);
            }
            UiConfig.Shade.gameObject.SetActive(true);
            if (UiConfig.FadeInDuration > 0f)
            {
                var twaen = TweenAlpha.Begin(UiConfig.Shade.gameObject, UiConfig.FadeInDuration, 1f);
                twaen.SetOnFinished(() => callback());
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Shows remaining troops per side. Once every sub-battle has finished, the context's final
        /// counts are used. Before that, leftCount is the defender army's losses so far and
        /// rightCount the attacker army's, each being the initial sum minus the current sum. Each
        /// displayed side subtracts its own army's losses from its initial count. A right side with
        /// no initial count shows "??", and nothing updates while either army is empty.
        /// </summary>
        private void OnStatsChange()
        {
            var leftUnits = _attackerArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>()).ToList();
            var rightUnits = _defenderArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>()).ToList();

            if (leftUnits.Count == 0 || rightUnits.Count == 0)
            {
                Log.Error("Army is null");
                return;
            }

            var oldLeftCount = leftUnits.Sum(controller => controller.CurrentCount);
            var initLeft = leftUnits.Sum(controller => controller.InitCount);
            var oldRightCount = rightUnits.Sum(controller => controller.CurrentCount);
            var initRight = rightUnits.Sum(controller => controller.InitCount);

            if (_finishCounter == _subBattles.Count)
            {
                Context.LeftAliveTroops.Set(Context.LeftAliveCount);
                Context.RightAliveTroops.Set(Context.RightInitCount <= 0 ? "??" : Context.RightAliveCount.ToString());
            }
            else
            {
                var leftCount = initRight - oldRightCount;
                var rightCount = initLeft - oldLeftCount;

                Context.LeftAliveTroops.Set(Context.LeftInitCount - (Context.YouIsAttacker ? rightCount : leftCount));
                Context.RightAliveTroops.Set(Context.RightInitCount <= 0 ? "??" : (Context.RightInitCount - (Context.YouIsAttacker ? leftCount : rightCount)).ToString());
            }
        }

        #region Classes

        /// <summary>
        /// Scene markers. The two corners bound the area where the armies stand, and their z values
        /// are the two army lines. The attack points' z values are where the sides meet.
        /// </summary>
        [Serializable]
        public class BattlegroundPoints
        {
           	public GameObject LeftTopCorner;
        	public GameObject RightBottomCorner;
            public GameObject LeftAttackPoint;
            public GameObject RightAttackPoint;
        }

        [Serializable]
        public class UiBattleConfig
        {
            public UISprite Shade;
            public UIWidget Stats;
            public UIWidget ResultBig;
            public UIWidget Dummy;
            public UIWidget RepeatButton;
            public UIWidget HospitalButton;
            public UIWidget BackButton;
            public UIWidget CancelButton;
            public UIWidget Loading;

            /// <summary>
            /// Durations in seconds: the fades are tween lengths, and the two delays feed
            /// WaitForSeconds.
            /// </summary>
            public float FadeOutDuration = 1f;
            public float FadeInDuration = 1f;
            public float BattleStartingDelay = 0.5f;
            public float ResultPopupDelay = 1f;
        }

        /// <summary>
        /// The first six values go to Context.CreateBattleData. UnitPlacingAngle is the arc in
        /// degrees over which a side's units spread around their target point.
        /// </summary>
        [Serializable]
        public class BattleViewParameters
        {
            public int MaxUnitsPerSide = 5;
            public int MaxUnitPerEnemy = 3;
            public int MaxHalfRounds = 6;
            public int TotalFatalityEnemiesMinCount = 3;
            public int SimpleFatalityChance = 10;
            public float SimpleFatalityFactor = 0.5f;
            public float UnitPlacingAngle = 180;
        }

        #endregion

        #endregion
    }
}
