/*
 * Tracks a scene object's construction level and its start and finish times, and derives time left
 * and percent progress from them. Update compares the incoming state with the current one and
 * enqueues level, start or finish events on the Constructable before copying the new values, so
 * the comparisons must run first. The Constructable is looked up lazily from
 * ConstructionWrapperReadOnly and kept. LeftTime measures against the server clock, while Progress
 * measures against the current user's normalization time.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class ConstructionObjInfo : IUpdatable<ConstructionObjInfo>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        [Json.Json("l")] public int Level;
        [Json.Json("s")] public DateTime? ConstructionStartTime;
        [Json.Json("f")] public DateTime? ConstructionFinishTime;
        [Json.Json("d")] public bool IsDestruction;
        
        /// <summary>
        /// Not serialized. When set, Progress skips its past-finish branch, and the flag also takes
        /// part in CalcHash.
        /// </summary>
        [JsonSkip] public bool InstantFinish;
        
        public void Update(UserEditGuard user, ConstructionObjInfo other)
        {
            // A null update leaves both the state and the event queues untouched.
            if (other == null) return;

            if (Level != other.Level)
            {
                Constructable.OnLevelChanged.Enqueue();
            }
            // Any change to either time raises one event: started when the new start time is set,
            // finished when it is null.
            if (ConstructionStartTime != other.ConstructionStartTime || ConstructionFinishTime != other.ConstructionFinishTime)
            {
                if (other.ConstructionStartTime != null)
                {
                    Constructable.OnConstructionStarted.Enqueue();
                }
                else
                {
                    Constructable.OnConstructionFinished.Enqueue();
                }
            }

            Level = other.Level;
            ConstructionStartTime = other.ConstructionStartTime;
            ConstructionFinishTime = other.ConstructionFinishTime;
        }

        /// <summary>
        /// Combines level, both times and InstantFinish with the multiply-by-397-then-XOR pattern.
        /// </summary>
        public int CalcHash()
        {
            var result = Level;
                result = result * 397 ^ ConstructionStartTime.GetHashCode();
                result = result * 397 ^ ConstructionFinishTime.GetHashCode();
                result = result * 397 ^ InstantFinish.GetHashCode();
            return result;
        }

        private Constructable _constructable;

        public Constructable Constructable
        {
            // Cached on first access. If the lookup returns null, ?? sees null again and the
            // lookup is retried on the next access.
            get { return _constructable ?? (_constructable = ConstructionWrapperReadOnly.GetConstructable(this)); }
        }

        /// <summary>
        /// Started, but no finish time has been assigned yet.
        /// </summary>
        public bool IsStartingProgress
        {
            get { return ConstructionStartTime != null && ConstructionFinishTime == null; }
        }

        /// <summary>
        /// Both times are set and differ. Equal times mark an instant build, which does not count
        /// as in progress.
        /// </summary>
        public bool IsInProgress
        {
            get
            {
                return ConstructionFinishTime != null &&
                       ConstructionStartTime != null &&
                       ConstructionFinishTime != ConstructionStartTime;
            }
        }

        /// <summary>
        /// Null without a finish time. Zero when the two times are equal or the finish has already
        /// passed. Otherwise it is finish minus server now, so a finish 600 seconds after now gives
        /// 10 minutes.
        /// </summary>
        public TimeSpan? LeftTime
        {
            get
            {
                if (ConstructionFinishTime == null)
                    return null;

                if (ConstructionStartTime == ConstructionFinishTime && ConstructionStartTime != null)
                {
                    return new TimeSpan();
                }

                var leftTime = (ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow);

                if (leftTime.TotalSeconds <= 0)
                {
                    return new TimeSpan();
                }

                return leftTime;
            }
        }

        public int? Progress
        {
            get
            {
                if (ConstructionFinishTime == null || ConstructionStartTime == null)
                {
                    return null;
                }
                var normalizationTime = UserReadGuard.Current.Normalization.Time;

                // Once normalization time is past the finish, the result is 100, and an error is
                // logged only in full normalization mode.
                if (!InstantFinish && (normalizationTime > ConstructionFinishTime.Value))
                {
                    if (Normalizer.Mode == NormalizationMode.Full)
                    {
                        Log.Error("Construction finish time < NormalizationTime");
                    }
                    return 100;                
                }

                var remainingTime = (ConstructionFinishTime.Value - normalizationTime).TotalSeconds;

                var totalAmount = (ConstructionFinishTime.Value - ConstructionStartTime.Value).TotalSeconds;

                // Equal start and finish would divide by zero, so that case counts as done.
                if (totalAmount == 0)
                {
                    return 100;
                }

                // Percent of elapsed time, truncated toward zero. With 100 s total and 30 s
                // remaining, 100 * (1 - 0.3) gives 70.
                return (int)(100 * (1 - remainingTime / totalAmount));
            }
        }
    }

}
