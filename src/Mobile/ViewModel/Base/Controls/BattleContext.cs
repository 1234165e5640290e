/*
 * Builds a staged replay of a stored battle report and handles the navigation buttons shown around
 * it. CreateBattleData reads the message selected by the static MessageId and turns each side's
 * troop counts into BattleUnitConfig entries. It then sorts and trims those entries, groups them
 * into SubBattleConfig pairings, decides between a total and a simple fatality, and spreads each
 * unit's losses over half-rounds. MessageId and OnCloseAction are static and must be set before
 * use. The exit paths close popups, log a cancel to analytics unless LogFinishBattle ran, and
 * raise OnBackToMainSceneEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Battle;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public partial class BattleContext : Assets.Core.ViewModel.Common.Contextes.SimpleContext
    {
        private static readonly Assets.Core.Dependencies.Logging.ILog Log = Assets.Core.Dependencies.Logging.LogManager.GetLogger(((System.Reflection.MemberInfo)System.Reflection.MethodBase.GetCurrentMethod()).DeclaringType);
        /// <summary>
        /// CreateBattleData recreates both lists empty on every call, so units from an earlier
        /// report never carry over, even when the method returns early.
        /// </summary>
        public System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> AttackerConfigs;
        public System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> DefenderConfigs;
        /// <summary>
        /// The left side always shows the reading user's party: attacker notes when that user
        /// attacked, defender notes otherwise.
        /// </summary>
        public readonly Assets.Mobile.ViewModel.Base.Controls.NoteContext LeftUser = new Assets.Mobile.ViewModel.Base.Controls.NoteContext();
        public readonly Assets.Mobile.ViewModel.Base.Controls.NoteContext RightUser = new Assets.Mobile.ViewModel.Base.Controls.NoteContext();
        /// <summary>
        /// CreateBattleData sets the alive strings to the same text as the totals, not to
        /// LeftAliveCount or RightAliveCount.
        /// </summary>
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty LeftAliveTroops = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty LeftTotalTroops = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty RightAliveTroops = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty RightTotalTroops = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty LoadingString = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.FloatProperty Progress = new Assets.Core.ViewModel.Common.Contextes.Core.FloatProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty IsVictory = new Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty();
        /// <summary>
        /// Notes for the report's other party; GoToOnMap reads them to find a map position.
        /// </summary>
        public Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.Notes RightNote;
        /// <summary>
        /// Static, so every BattleContext instance shares it, including the analytics calls; it
        /// must point at the report before CreateBattleData runs.
        /// </summary>
        public static long MessageId;
        /// <summary>
        /// Static callback run by OnBackToMainScene before leaving; nothing here clears it after
        /// use.
        /// </summary>
        public static System.Action OnCloseAction;
        /// <summary>
        /// Makes ToMainScene request the scene switch only once per instance.
        /// </summary>
        private bool _exitAlreadyClicked;
        /// <summary>
        /// Cleared by LogStartBattle and set by LogFinishBattle; GoToMainScene logs a cancel only
        /// while it is false.
        /// </summary>
        private bool _isFinished;
        private int _simpleFatalityChange;
        private float _simpleFatalityFactor;
        private System.Action _onPlay;
        private System.Action _onBackToMainScene;
        public event System.Action OnPlay
        {
            add
            {
                this._onPlay += value;
            }
            remove
            {
                this._onPlay -= value;
            }
        }
        public event System.Action OnBackToMainSceneEvent
        {
            add
            {
                this._onBackToMainScene += value;
            }
            remove
            {
                this._onBackToMainScene -= value;
            }
        }
        /// <summary>
        /// Taken from TroopsInitial, which holds the reading user's troops whichever side they
        /// fought on.
        /// </summary>
        public long LeftInitCount
        {
            get;
            private set;
        }
        public long RightInitCount
        {
            get;
            private set;
        }
        public long LeftAliveCount
        {
            get;
            private set;
        }
        public long RightAliveCount
        {
            get;
            private set;
        }
        public int MaxUnitsPerSide
        {
            get;
            private set;
        }
        /// <summary>
        /// A side keeps at most this many units for each unit left on the opposing side.
        /// </summary>
        public int MaxUnitPerEnemy
        {
            get;
            private set;
        }
        /// <summary>
        /// Full half-round count for a unit that survives. CalculateRounds gives a killed unit one
        /// fewer, and CalculateTroopDamageList spreads losses over enemyCount * MaxHalfRounds / 2
        /// steps.
        /// </summary>
        public int MaxHalfRounds
        {
            get;
            private set;
        }
        public int TotalFatalityEnemiesMinCount
        {
            get;
            private set;
        }
        public int SimpleFatalityChance
        {
            get
            {
                return this._simpleFatalityChange;
            }
            // Values outside 0..100 are ignored and the old value stays, which is 0 on a new
            // instance.
            set
            {
                if (value > 100 || value < 0) {
                    return;
                }
                this._simpleFatalityChange = value;
            }
        }
        public float SimpleFatalityFactor
        {
            get
            {
                return this._simpleFatalityFactor;
            }
            // Values outside 0..1 are ignored, so the previous factor, 0 on a new instance, is
            // kept.
            set
            {
                if (value > 1f || value < 0f) {
                    return;
                }
                this._simpleFatalityFactor = value;
            }
        }
        public bool IsFirstBattle
        {
            get;
            private set;
        }
        public bool SimpleFatality
        {
            get;
            private set;
        }
        public bool TotalFatality
        {
            get;
            private set;
        }
        public bool AttackersFatality
        {
            get;
            private set;
        }
        public bool YouIsAttacker
        {
            get;
            private set;
        }
        /// <summary>
        /// Looks only at TroopsLosses, the reading user's own losses, never at the opponent's.
        /// </summary>
        public bool IsLoseless
        {
            get;
            private set;
        }
        /// <summary>
        /// Stays null when CreateBattleData returns before any pairing is built.
        /// </summary>
        public System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig> SubBattles
        {
            get;
            private set;
        }
        /// <summary>
        /// Limits and empty lists are set before any early return (inactive model, missing message,
        /// no opposing units). The defaults are 7 units per side, 3 per enemy, 6 half-rounds, total
        /// fatality against 3 or more enemy types, a 10 percent simple fatality chance, and half of
        /// a unit's losses in the fatality blow.
        /// </summary>
        public void CreateBattleData(int maxUnitsPerSide = 7, int maxUnitsPerUnit = 3, int maxHalfRounds = 6, int totalFatalityEnemiesMinCount = 3, int simpleFatalityChance = 10, float simpleFatalityFactor = 0.5f)
        {
            this.MaxUnitsPerSide = maxUnitsPerSide;
            this.MaxUnitPerEnemy = maxUnitsPerUnit;
            this.MaxHalfRounds = maxHalfRounds;
            this.TotalFatalityEnemiesMinCount = totalFatalityEnemiesMinCount;
            this.SimpleFatalityChance = simpleFatalityChance;
            this.SimpleFatalityFactor = simpleFatalityFactor;
            this.AttackerConfigs = new System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig>();
            this.DefenderConfigs = new System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig>();
            if (!Assets.Core.Model.AppModel.IsActive) {
                return;
            }
            using (var _reader = Assets.Core.Model.AppModel.ReadUserOrUseCurrent()) {
                var msg = _reader.Messages.Repository.GetMessage(Assets.Mobile.ViewModel.Base.Controls.BattleContext.MessageId);
                if (msg == null) {
                    return;
                }
                var br = msg.Body.BattleResult;
                this.IsFirstBattle = br.AttackerUserId == (-Assets.Core.Model.AppModel.UserId);
                this.YouIsAttacker = br.AttackerUserId == _reader.Id;
                // The user won when the attacker's win flag matches their role: they attacked and
                // the attacker won, or they defended and the attacker lost.
                this.IsVictory.Set((bool)(br.AttackerWon == this.YouIsAttacker));
                var attackerNotes = Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.GetAttackerNotes(_reader, msg);
                var defenderNotes = Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.GetDefenderNotes(_reader, msg);
                Assets.Mobile.ViewModel.Base.Forms.MailForm.BattleResultContext.UpdateNote(this.LeftUser, this.YouIsAttacker ? attackerNotes : defenderNotes);
                Assets.Mobile.ViewModel.Base.Forms.MailForm.BattleResultContext.UpdateNote(this.RightUser, this.YouIsAttacker ? defenderNotes : attackerNotes);
                this.RightNote = Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.GetNotes(msg);
                // TroopsInitial and TroopsLosses belong to the reading user and Opponent* to the
                // other party, so they are swapped into attacker and defender order here.
                // FilterTroops drops robots and ids that are not troops.
                var attackerInitial = this.FilterTroops(this.YouIsAttacker ? br.TroopsInitial : br.OpponentTroopsInitial);
                var defenderInitial = this.FilterTroops(this.YouIsAttacker ? br.OpponentTroopsInitial : br.TroopsInitial);
                var attackerLoses = this.FilterTroops(this.YouIsAttacker ? br.TroopsLosses : br.OpponentTroopsLosses);
                var defenderLoses = this.FilterTroops(this.YouIsAttacker ? br.OpponentTroopsLosses : br.TroopsLosses);
                // Totals come from the unfiltered troop sets through Capacity(), so they can
                // include troops that FilterTroops removes from the configs.
                this.LeftInitCount = br.TroopsInitial.Capacity();
                this.RightInitCount = br.OpponentTroopsInitial == null ? 0L : br.OpponentTroopsInitial.Capacity();
                this.LeftAliveCount = this.LeftInitCount - br.TroopsLosses.Capacity();
                // A missing opponent set gives 0, which the total string below shows as "??".
                this.RightAliveCount = br.OpponentTroopsLosses == null || br.OpponentTroopsInitial == null ? 0L : this.RightInitCount - br.OpponentTroopsLosses.Capacity();
                this.LeftTotalTroops.Set(this.LeftInitCount <= 0L ? "??" : this.LeftInitCount.ToString());
                this.RightTotalTroops.Set(this.RightInitCount <= 0L ? "??" : this.RightInitCount.ToString());
                this.LeftAliveTroops.Set((string)this.LeftTotalTroops);
                this.RightAliveTroops.Set((string)this.RightTotalTroops);
                this.IsLoseless = br.TroopsLosses.IsEmpty;
                // Initial troops must be added before losses, because losses only update units
                // that are already in the list.
                this.SetTroopsCountList(attackerInitial, this.AttackerConfigs, false);
                this.SetTroopsCountList(defenderInitial, this.DefenderConfigs, false);
                this.SetTroopsCountList(attackerLoses, this.AttackerConfigs, true);
                this.SetTroopsCountList(defenderLoses, this.DefenderConfigs, true);
                // After sorting, support units come first and the rest follow by descending Health
                // times force value.
                this.AttackerConfigs.Sort(this.TroopsComparer);
                this.DefenderConfigs.Sort(this.TroopsComparer);
                // Example: 9 attackers against 2 defenders with the defaults. Attackers keep
                // min(min(9, 7), 3*2) = 6, then defenders keep min(min(2, 7), 3*6) = 2. The
                // defender cap uses the attacker count after it has already been trimmed.
                this.AttackerConfigs = this.AttackerConfigs.GetRange(0, System.Math.Min(System.Math.Min(this.AttackerConfigs.Count, this.MaxUnitsPerSide), this.MaxUnitPerEnemy * this.DefenderConfigs.Count));
                this.DefenderConfigs = this.DefenderConfigs.GetRange(0, System.Math.Min(System.Math.Min(this.DefenderConfigs.Count, this.MaxUnitsPerSide), this.MaxUnitPerEnemy * this.AttackerConfigs.Count));
                // The larger side's maxSide units are shared among battlesCount sub-battles, and
                // each sub-battle gets one unit of the smaller side.
                var maxSide = System.Math.Max(this.AttackerConfigs.Count, this.DefenderConfigs.Count);
                var battlesCount = System.Math.Min(this.AttackerConfigs.Count, this.DefenderConfigs.Count);
                // No pairing is possible when either side is empty, so the view leaves at once
                // through OnBackToMainScene.
                if (battlesCount == 0) {
                    this.OnBackToMainScene();
                    return;
                }
                var countsList = Assets.Mobile.ViewModel.Base.Controls.BattleContext.GetSubbattlesCountsList(maxSide, battlesCount);
                this.SubBattles = Assets.Mobile.ViewModel.Base.Controls.BattleContext.SpreadUnits(battlesCount, countsList, this.AttackerConfigs, this.DefenderConfigs);
                // A total fatality rules out a simple one. In the total case SetTotalFatality
                // replaces the round and health calculation with a single half-round per unit.
                this.TotalFatality = this.IsTotalFatality(br);
                this.SimpleFatality = !this.TotalFatality && this.IsBeginingFatality(msg);
                if (this.TotalFatality) {
                    this.SetTotalFatality(br);
                }
                else {
                    // SetSimpleFatality must run before CalculateHealth, which reads
                    // AttackersFatality and SimpleFatality to add the final blow.
                    if (this.SimpleFatality) {
                        this.SetSimpleFatality(br);
                    }
                    this.CalculateRounds(this.SubBattles);
                    this.CalculateHealth(this.SubBattles);
                }
            }
        }
        /// <summary>
        /// Winner and loser are chosen from the user's side through IsVictory, and a side with no
        /// initial troops falls back to its losses. The result is true when the winner brought
        /// exactly one troop type and the loser at least TotalFatalityEnemiesMinCount types, e.g. 1
        /// type against 3 with the default minimum. Types are counted unfiltered, so robot types
        /// count.
        /// </summary>
        private bool IsTotalFatality(Assets.Core.Model.Gameplay.Troops.BattleResult br)
        {
            var winnerTroops = (bool)this.IsVictory ? br.TroopsInitial : br.OpponentTroopsInitial;
            var looserTroops = (bool)this.IsVictory ? br.OpponentTroopsInitial : br.TroopsInitial;
            if (winnerTroops == null) {
                winnerTroops = (bool)this.IsVictory ? br.TroopsLosses : br.OpponentTroopsLosses;
            }
            if (winnerTroops == null) {
                Assets.Mobile.ViewModel.Base.Controls.BattleContext.Log.Error("Winner troops is null");
                return false;
            }
            if (looserTroops == null) {
                looserTroops = (bool)this.IsVictory ? br.OpponentTroopsLosses : br.TroopsLosses;
            }
            if (looserTroops == null) {
                Assets.Mobile.ViewModel.Base.Controls.BattleContext.Log.Error("Looser troops is null");
                return false;
            }
            return winnerTroops.CountByType.Count == 1 && looserTroops.CountByType.Count >= this.TotalFatalityEnemiesMinCount;
        }
        /// <summary>
        /// br.AttackerWon, not the user's side, picks the winning list, whose middle unit is
        /// flagged. With 5 units that is index (5-1)/2 = 2, and with 4 units index 1.
        /// AttackersFatality records which side deals the blow.
        /// </summary>
        private void SetSimpleFatality(Assets.Core.Model.Gameplay.Troops.BattleResult br)
        {
            this.AttackersFatality = br.AttackerWon;
            var _targetConfigs = br.AttackerWon ? this.AttackerConfigs : this.DefenderConfigs;
            var _middleConfig = _targetConfigs[(_targetConfigs.Count - 1) / 2];
            _middleConfig.Fatality = true;
        }
        /// <summary>
        /// Every unit in both trimmed lists gets one half-round that holds all of its losses. The
        /// winning side's first unit after sorting is flagged for the fatality.
        /// </summary>
        private void SetTotalFatality(Assets.Core.Model.Gameplay.Troops.BattleResult br)
        {
            foreach (var subConfig in this.AttackerConfigs.Union(this.DefenderConfigs)) {
                subConfig.HalfRounds = 1;
                subConfig.RoundsLoses.Add(subConfig.Loses);
            }
            {
                var _targetConfigs = br.AttackerWon ? this.AttackerConfigs : this.DefenderConfigs;
                _targetConfigs[0].Fatality = true;
            }
        }
        /// <summary>
        /// Keeps only ids whose static type exists, is a troop and is not in the Robots group. The
        /// query is lazy and runs when SetTroopsCountList enumerates it. Null input returns null,
        /// which SetTroopsCountList skips.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, long>> FilterTroops(Assets.Core.Model.Gameplay.Troops.Troops troops)
        {
            if (troops == null) {
                return null;
            }
            var dict = troops.CountByType;
            return dict.Where(pair => {
                           var _type = Assets.Core.Model.Gameplay.Static.StaticData.GetObjectType(pair.Key);
                           return _type != null && _type.IsTroop && _type.TroopsInfo.GroupId != Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Robots;
                       });
        }
        /// <summary>
        /// Initial troops add one unit per type with its count as Health; losses set Loses on the
        /// unit of that type already added. Null troops leave the list as it is.
        /// </summary>
        private void SetTroopsCountList(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, long>> troops, System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> configs, bool isLoses)
        {
            if (troops == null) {
                return;
            }
            foreach (var pair in troops) {
                if (!isLoses) {
                    configs.Add(new Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig { Id = pair.Key, Health = pair.Value });
                    continue;
                }
                // A loss for a type that has no unit from the initial set is dropped.
                var config = configs.Find(c => c.Id == pair.Key);
                if (config != null) {
                    config.Loses = pair.Value;
                }
            }
        }
        /// <summary>
        /// Support units (those with SupportParameters) sort ahead of all others. The rest are
        /// ordered by Health times force value, larger first: 100 units with attack 5 (500) go
        /// before 40 with attack 10 (400). List.Sort is not stable, so units with equal force may
        /// swap.
        /// </summary>
        private int TroopsComparer(Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig firstUnitConfig, Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig secondUnitConfig)
        {
            var firstType = Assets.Core.Model.Gameplay.Static.StaticData.GetObjectType(firstUnitConfig.Id);
            var secondType = Assets.Core.Model.Gameplay.Static.StaticData.GetObjectType(secondUnitConfig.Id);
            var firstIsSupport = firstType.TroopsInfo.SupportParameters != null;
            var secondIsSupport = secondType.TroopsInfo.SupportParameters != null;
            if (firstIsSupport && !secondIsSupport) {
                return -1;
            }
            if (!firstIsSupport && secondIsSupport) {
                return 1;
            }
            var firstForceValue = firstUnitConfig.Health * this.getForceValueFromUnit(firstType);
            var secondForceValue = secondUnitConfig.Health * this.getForceValueFromUnit(secondType);
            if (firstForceValue > secondForceValue) {
                return -1;
            }
            if (firstForceValue < secondForceValue) {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Always uses level 1 stats. Recon units are rated by the Defense entry at index 3 rather
        /// than by attack, and the value is truncated to int.
        /// </summary>
        private int getForceValueFromUnit(Assets.Core.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType type)
        {
            var _lvl_info = type.TroopsInfo.GetLevelInfo<Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsLevelInfo>(1);
            int _result;
            if (type.TroopsInfo.KindId == Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Recon) {
                _result = (int)_lvl_info.BattleParameters.Defense[3].Defense;
            }
            else {
                _result = (int)_lvl_info.BattleParameters.Attack;
            }
            return _result;
        }
        /// <summary>
        /// Each unit's losses are spread against the enemies of its own sub-battle only; attackers
        /// pass isDefender false and defenders true.
        /// </summary>
        private void CalculateHealth(System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig> subBattles)
        {
            foreach (var subBattle in subBattles) {
                foreach (var attacker in subBattle.AttackerConfigs) {
                    this.CalculateTroopDamageList(attacker, false, subBattle.DefenderConfigs);
                }
                foreach (var defender in subBattle.DefenderConfigs) {
                    this.CalculateTroopDamageList(defender, true, subBattle.AttackerConfigs);
                }
            }
        }
        /// <summary>
        /// halfRounds is enemies * MaxHalfRounds / 2 with integer division. An attacker that
        /// survives loses one step for each enemy that will be wiped out. The losses left after the
        /// fatality share are split evenly, and the remainder adds 1 to each of the last
        /// moduleValue steps. Example with 2 enemies, MaxHalfRounds 6, Loses 20 and no fatality: 6
        /// steps, 20/6 = 3 remainder 2, giving 3,3,3,3,4,4.
        /// </summary>
        private void CalculateTroopDamageList(Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig unit, bool isDefender, System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> enemyConfigs)
        {
            var halfRounds = enemyConfigs.Count * this.MaxHalfRounds / 2;
            if (!isDefender && !this.WillKilled(unit)) {
                // An enemy whose losses equal its health is one that will be killed.
                halfRounds -= enemyConfigs.Count(config => config.Loses == config.Health);
            }
            // The blow lands on the losing side: a fatality dealt by attackers hits defenders
            // (isDefender true), and the reverse. Example: Loses 20 with factor 0.5 puts 10 in an
            // extra final step and spreads the other 10.
            var simpleFatality = this.AttackersFatality == isDefender && this.SimpleFatality;
            var fatalityValue = !simpleFatality ? 0L : (long)(unit.Loses * this.SimpleFatalityFactor);
            var losesValue = (unit.Loses - fatalityValue) / halfRounds;
            var moduleValue = (unit.Loses - fatalityValue) % halfRounds;
            for (var i = 0; i < halfRounds; i++) {
                var value = losesValue + (halfRounds - moduleValue > i ? 0 : 1);
                unit.RoundsLoses.Add(value);
            }
            if (simpleFatality) {
                unit.RoundsLoses.Add(fatalityValue);
            }
        }
        /// <summary>
        /// Deals maxSide units round-robin into battlesCount buckets, so bucket sizes differ by at
        /// most one and the earlier buckets get the extras. rows is the ceiling of maxSide /
        /// battlesCount. Example: maxSide 7 and 3 battles give rows 3 and counts 3, 2, 2.
        /// </summary>
        private static System.Collections.Generic.List<int> GetSubbattlesCountsList(int maxSide, int battlesCount)
        {
            var countsList = new System.Collections.Generic.List<int>();
            var rows = (int)(maxSide / (float)battlesCount + (maxSide % battlesCount <= 0 ? 0f : 1f));
            for (var i = 0; i < rows; i++) {
                for (var j = 0; j < battlesCount; j++) {
                    // The counter is decremented before the test, so once all maxSide units are
                    // dealt the remaining slots of the last row are skipped.
                    if (--maxSide < 0) {
                        continue;
                    }
                    if (countsList.Count <= j) {
                        countsList.Add(0);
                    }
                    countsList[j]++;
                }
            }
            return countsList;
        }
        /// <summary>
        /// Walks the larger list in order, giving sub-battle i the next countsList[i] units, and
        /// pairs it with the i-th unit of the smaller list. The counts sum to the larger list's
        /// length, so counter stays in range. With equal lengths the defender list is treated as
        /// the larger one. Units keep their sorted order, so the first sub-battles get the units
        /// that sorted first.
        /// </summary>
        private static System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig> SpreadUnits(int battlesCount, System.Collections.Generic.List<int> countsList, System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> attacker, System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> defender)
        {
            var counter = 0;
            var largeAttacker = attacker.Count > defender.Count;
            var largeArray = largeAttacker ? attacker : defender;
            var smallArray = largeAttacker ? defender : attacker;
            var subBattles = new System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig>();
            for (var i = 0; i < battlesCount; i++) {
                var config = new Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig();
                subBattles.Add(config);
                var targetFirst = largeAttacker ? config.AttackerConfigs : config.DefenderConfigs;
                var targetSecond = largeAttacker ? config.DefenderConfigs : config.AttackerConfigs;
                for (var j = 0; j < countsList[i]; j++) {
                    targetFirst.Add(largeArray[counter]);
                    counter++;
                }
                targetSecond.Add(smallArray[i]);
            }
            return subBattles;
        }
        /// <summary>
        /// A defender that will be killed gets MaxHalfRounds - 1 half-rounds, while a surviving one
        /// gets the full count. Attackers get the full count if any defender in their sub-battle
        /// survives, otherwise one fewer. With the default 6, a killed defender plays 5.
        /// </summary>
        private void CalculateRounds(System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.SubBattleConfig> subBattles)
        {
            foreach (var subBattle in subBattles) {
                var attackerImmortal = subBattle.DefenderConfigs.FirstOrDefault(config => !this.WillKilled(config)) != null;
                foreach (var defenderConfig in subBattle.DefenderConfigs) {
                    defenderConfig.HalfRounds = this.WillKilled(defenderConfig) ? this.MaxHalfRounds - 1 : this.MaxHalfRounds;
                }
                foreach (var attackerConfig in subBattle.AttackerConfigs) {
                    attackerConfig.HalfRounds = attackerImmortal ? this.MaxHalfRounds : this.MaxHalfRounds - 1;
                }
            }
        }
        /// <summary>
        /// A unit counts as killed only when its losses exactly equal its whole count.
        /// </summary>
        private bool WillKilled(Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig config)
        {
            return config.Health == config.Loses;
        }
        /// <summary>
        /// Closes popups, then raises OnPlay when at least one handler is attached.
        /// </summary>
        public void OnReplay()
        {
            Assets.Core.ViewModel.AppViewModel.Popups.CloseAllPopups();
            if (this._onPlay != null) {
                this._onPlay();
            }
        }
        /// <summary>
        /// Queues the hospital form to open automatically, then leaves through GoToMainScene, which
        /// also logs a cancel if the battle was not finished.
        /// </summary>
        public void OnHospital()
        {
            Assets.Core.ViewModel.AppViewModel.Popups.CloseAllPopups();
            AutoFirstOpenContext.QueryQueue.Enqueue(new Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries.AutoOpenFormQuery(FormType.HospitalForm, 0, null));
            this.GoToMainScene();
        }
        /// <summary>
        /// Runs the static OnCloseAction first, then leaves. CreateBattleData also calls this when
        /// there is nothing to show.
        /// </summary>
        public void OnBackToMainScene()
        {
            if (Assets.Mobile.ViewModel.Base.Controls.BattleContext.OnCloseAction != null) {
                Assets.Mobile.ViewModel.Base.Controls.BattleContext.OnCloseAction();
            }
            this.GoToMainScene();
        }
        /// <summary>
        /// Clears the finished flag, so an exit before LogFinishBattle is logged as a cancel.
        /// </summary>
        public void LogStartBattle()
        {
            this._isFinished = false;
            Assets.Core.Model.AppModel.Analytics.TryLogBattleReportAction(Assets.Mobile.ViewModel.Base.Controls.BattleContext.MessageId, Assets.Core.Model.Gameplay.Battle.LogBattleAction.Opening);
        }
        public void LogFinishBattle()
        {
            this._isFinished = true;
            Assets.Core.Model.AppModel.Analytics.TryLogBattleReportAction(Assets.Mobile.ViewModel.Base.Controls.BattleContext.MessageId, Assets.Core.Model.Gameplay.Battle.LogBattleAction.Finish);
        }
        /// <summary>
        /// Requests the MainSync scene once; later calls on this instance do nothing. Unlike
        /// GoToMainScene, it logs nothing and raises no event.
        /// </summary>
        public void ToMainScene()
        {
            if (!this._exitAlreadyClicked) {
                Assets.Core.ViewModel.AppViewModel.SwitchToScene(SceneId.MainSync, null);
                this._exitAlreadyClicked = true;
            }
        }
        /// <summary>
        /// A deterministic pick, so the same report always gives the same result. It adds the
        /// battle time's seconds, both user ids and 11, takes the sum modulo 100, and compares that
        /// with SimpleFatalityChance. Example: seconds 30, ids 1000 and 2005 give 3046 % 100 = 46,
        /// which is not below 10, so there is no fatality.
        /// </summary>
        public bool IsBeginingFatality(Assets.Core.Model.Gameplay.Messages.Data.Message msg)
        {
            var br = msg.Body.BattleResult;
            var secs = msg.Body.BattleResult.Time.Second;
            var mh = br.DefenderUserId;
            var ba = br.AttackerUserId;
            var multipliedSecs = secs + mh + ba + 11L;
            return multipliedSecs % 100L < this.SimpleFatalityChance;
        }
        /// <summary>
        /// Prefers the user note's map position and falls back to the location note's. When neither
        /// gives one, the method only closes popups. The jump to the map happens only if the user
        /// answers Yes.
        /// </summary>
        public void GoToOnMap()
        {
            Assets.Core.ViewModel.AppViewModel.Popups.CloseAllPopups();
            var mapPos = this.RightNote.UserNote == null ? (this.RightNote.LocationNote == null ? null : this.RightNote.LocationNote.MapPos) : this.RightNote.UserNote.MapPos;
            if (mapPos == null) {
                return;
            }
            Assets.Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"), Assets.Core.ViewModel.Common.Misc.DialogResult.Yes | Assets.Core.ViewModel.Common.Misc.DialogResult.No, true, delegate (Assets.Core.ViewModel.Common.Misc.DialogResult result) {
                if (result != Assets.Core.ViewModel.Common.Misc.DialogResult.Yes) {
                    return;
                }
                Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoFirstOpenContext.GoToSectorOnMainScene(mapPos);
                this.GoToMainScene();
            }, null, null, false, Assets.Core.ViewModel.Common.Navigation.ButtonColor.Red);
        }
        /// <summary>
        /// The cancel is logged only when LogFinishBattle has not run since LogStartBattle.
        /// Notifications are cleared only when an OnBackToMainSceneEvent handler is attached.
        /// </summary>
        public void GoToMainScene()
        {
            if (!this._isFinished) {
                Assets.Core.Model.AppModel.Analytics.TryLogBattleReportAction(Assets.Mobile.ViewModel.Base.Controls.BattleContext.MessageId, Assets.Core.Model.Gameplay.Battle.LogBattleAction.Cancel);
            }
            Assets.Core.ViewModel.AppViewModel.Popups.CloseAllPopups();
            if (this._onBackToMainScene != null) {
                this._onBackToMainScene();
                using (var _cancel_reader = Assets.Core.Model.AppModel.ReadUserOrUseCurrent()) {
                    _cancel_reader.Notifications.Clear();
                }
            }
        }
        /// <summary>
        /// One troop type on one side. Id is the type id, Health its initial count and Loses the
        /// count lost. HalfRounds is the step count the view plays, and RoundsLoses holds per-step
        /// losses that add up to Loses. Fatality marks the winning-side unit picked for the
        /// fatality.
        /// </summary>
        public class BattleUnitConfig
        {
            public int Id;
            public long Health;
            public long Loses;
            public int HalfRounds;
            public bool Fatality;
            public readonly System.Collections.Generic.List<long> RoundsLoses = new System.Collections.Generic.List<long>();
            public BattleUnitConfig()
            {
            }
        }
        /// <summary>
        /// One pairing built by SpreadUnits, where one side holds a single unit and the other one
        /// or more. Its entries are the same objects as those in the top-level lists, so later
        /// changes show in both.
        /// </summary>
        public class SubBattleConfig
        {
            public readonly System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> AttackerConfigs = new System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig>();
            public readonly System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig> DefenderConfigs = new System.Collections.Generic.List<Assets.Mobile.ViewModel.Base.Controls.BattleContext.BattleUnitConfig>();
            public SubBattleConfig()
            {
            }
        }
    }
}
