/*
 * Drives a battle replay unit by unit: SubscribeAllControllers hooks each unit's animation
 * controller, SetEnemiesList gives each side the other side's controllers as enemies, and
 * InitAndPlay resets the counters and starts every unit running. From then on each OnActionEvent
 * pops the next UnitActions entry of that unit's schedule, applies its losses to the controller's
 * counts, sets the matching animation and raises OnRefreshUi. Subscribing must come before
 * InitAndPlay, or the first events are missed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Mobile.ViewModel.Base.Controls.BattleContext;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
    /// <summary>
    /// Plays one sub battle of a replay: every unit runs to its target and then works through its
    /// schedule, one step each time its animation reports the previous step done. Losses come from
    /// the unit's RoundsLoses, one entry per half round it is hit. OnFinish is raised once every
    /// schedule is done.
    /// </summary>
    public class SubBattleController : MonoBehaviour
    {
        public enum AnimationState
        {
            Idle,
            Run,
            Attack,
            Hit,
            Death,
            Preparation,
            Fatality
        }

        /// <summary>
        /// One unit's part in the replay: its controller, its config, its remaining steps and its
        /// progress through RoundsLoses.
        /// </summary>
        public class ScheduledUnit
        {
            public BattleUnitAnimationController Unit;
            public BattleUnitConfig Config;
            public readonly List<UnitActions> Schedule = new List<UnitActions>();

            /// <summary>
            /// Index of the next RoundsLoses entry; it rises on every TakeRoundLoses, even past the
            /// list's end.
            /// </summary>
            internal int HalfRound;
            /// <summary>
            /// Keeps a unit from being counted twice in _finishedUnits when its controller reports
            /// again after the schedule ran out.
            /// </summary>
            internal bool Done;

            /// <summary>
            /// Takes the fatality losses: the entry of RoundsLoses after the half rounds, or all
            /// that is left of the planned losses when there is none.
            /// </summary>
            public void ExecuteFatalityDamage()
            {
                // With HalfRounds 3 and four RoundsLoses entries the last entry is taken; with
                // only three, Loses minus DeadCount, e.g. 100 - 70 = 30.
                var loses = Config.RoundsLoses.Count > Config.HalfRounds
                    ? Config.RoundsLoses[Config.RoundsLoses.Count - 1]
                    : Config.Loses - Unit.DeadCount;
                TakeLoses(loses);
            }

            internal void TakeRoundLoses()
            {
                // Past the end of RoundsLoses a half round takes no losses but still advances the
                // counter.
                if (HalfRound < Config.RoundsLoses.Count)
                {
                    TakeLoses(Config.RoundsLoses[HalfRound]);
                }
                HalfRound++;
            }

            internal void TakeLoses(long loses)
            {
                if (loses <= 0)
                {
                    return;
                }
                Unit.DeadCount += loses;
                // Clamped at 0: InitCount 50 with DeadCount 60 gives 0, not -10.
                Unit.CurrentCount = Math.Max(0, Unit.InitCount - Unit.DeadCount);
            }
        }

        public bool YouIsAttacker;

        public readonly List<ScheduledUnit> LeftUnits = new List<ScheduledUnit>();
        public readonly List<ScheduledUnit> RightUnits = new List<ScheduledUnit>();

        public event Action OnFatality;
        public event Action OnFinish;
        public event Action OnRefreshUi;

        private int _finishedUnits;

        /// <summary>
        /// The player's units are on the left, so the attackers are there when the player attacks.
        /// </summary>
        public List<ScheduledUnit> AttackerUnits
        {
            get { return YouIsAttacker ? LeftUnits : RightUnits; }
        }

        public List<ScheduledUnit> DefenderUnits
        {
            get { return YouIsAttacker ? RightUnits : LeftUnits; }
        }

        private IEnumerable<ScheduledUnit> AllUnits
        {
            get { return LeftUnits.Concat(RightUnits); }
        }

        public void SubscribeAllControllers()
        {
            foreach (var unit in AllUnits)
            {
                // Each controller must be subscribed once; a second call would make every event
                // advance the schedule twice.
                unit.Unit.OnActionEvent += OnUnitAction;
            }
        }

        public void SetEnemiesList()
        {
            foreach (var unit in LeftUnits)
            {
                // Each unit gets its own new list of the other side's controllers.
                unit.Unit.Enemies = RightUnits.Select(enemy => enemy.Unit).ToList();
            }
            foreach (var unit in RightUnits)
            {
                unit.Unit.Enemies = LeftUnits.Select(enemy => enemy.Unit).ToList();
            }
        }

        /// <summary>
        /// Sends every unit running to its target; its schedule starts when it arrives.
        /// </summary>
        public void InitAndPlay()
        {
            // Counting restarts from zero, so OnFinish needs every unit to run out again.
            _finishedUnits = 0;
            foreach (var unit in AllUnits)
            {
                unit.Done = false;
                unit.Unit.SetState(AnimationState.Run);
            }
        }

        protected void OnDestroy()
        {
            foreach (var unit in AllUnits)
            {
                // Unity's null check skips controllers that were already destroyed.
                if (unit.Unit)
                {
                    unit.Unit.OnActionEvent -= OnUnitAction;
                }
            }
        }

        /// <summary>
        /// The finished state is not used; any event from a controller moves its unit to the next
        /// step.
        /// </summary>
        private void OnUnitAction(BattleUnitAnimationController controller, AnimationState finished)
        {
            // Events from controllers in neither list are ignored.
            var unit = AllUnits.FirstOrDefault(u => u.Unit == controller);
            if (unit != null)
            {
                NextAction(unit);
            }
        }

        private void NextAction(ScheduledUnit unit)
        {
            if (unit.Schedule.Count == 0)
            {
                if (unit.Done)
                {
                    return;
                }

                unit.Done = true;
                _finishedUnits++;
                // Compared with the list sizes at this moment: 3 left and 2 right units need five
                // completions, and Done keeps this from being reached twice.
                if (_finishedUnits == LeftUnits.Count + RightUnits.Count && OnFinish != null)
                {
                    OnFinish();
                }
                return;
            }

            var action = unit.Schedule[0];
            // The step is removed before it is acted on, so the event its animation raises leads
            // to the following step.
            unit.Schedule.RemoveAt(0);
            switch (action)
            {
                case UnitActions.Preparation:
                    unit.Unit.SetState(AnimationState.Preparation);
                    break;
                case UnitActions.Fatality:
                    unit.Unit.SetState(AnimationState.Fatality);
                    if (OnFatality != null)
                    {
                        OnFatality();
                    }
                    break;
                case UnitActions.MakeLoses:
                    // The attacking side only plays Attack; no counts change.
                    unit.Unit.SetState(AnimationState.Attack);
                    break;
                case UnitActions.NeedMakeLoses:
                    // One RoundsLoses entry is taken; the unit plays Hit while any remain and
                    // Death otherwise.
                    unit.TakeRoundLoses();
                    unit.Unit.SetState(unit.Unit.CurrentCount > 0 ? AnimationState.Hit : AnimationState.Death);
                    break;
                case UnitActions.LosesOnAttack:
                    // The whole of Config.Loses is taken at once.
                    unit.TakeLoses(unit.Config.Loses);
                    unit.Unit.SetState(AnimationState.Hit);
                    break;
                case UnitActions.TotalLoses:
                    // Adds Config.Health to DeadCount and plays Death whatever count is left.
                    unit.TakeLoses(unit.Config.Health);
                    unit.Unit.SetState(AnimationState.Death);
                    break;
                case UnitActions.EndRoundFromStaying:
                    // Takes the half round's losses as NeedMakeLoses does, but always plays Death.
                    unit.TakeRoundLoses();
                    unit.Unit.SetState(AnimationState.Death);
                    break;
            }

            // Raised after each step taken, also after steps that change no counts.
            if (OnRefreshUi != null)
            {
                OnRefreshUi();
            }
        }
    }
}
