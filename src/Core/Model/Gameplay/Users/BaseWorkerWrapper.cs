/*
 * Base for worker pools whose fixed Workers array is rebuilt by Update from three inputs supplied
 * by subclasses: the count of regular workers, the expiry times of additional workers, and the
 * scene objects currently in progress. Update resets every slot and then hands each in-progress
 * object that needs one a worker: a regular one first, then a temporary one that lasts long
 * enough, then a disabled slot when time validation is off. It finally queues OnChanged. The count
 * properties read the resulting slot states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Core.Model.Gameplay.Users
{
   
    public abstract class BaseWorkerWrapper
    {
        protected readonly UserWrapper User;
        public readonly UserEvent OnChanged = new UserEvent("Researchers.OnChanged");
        
        protected BaseWorkerWrapper(UserWrapper user)
        {
            User = user;
           
        }

        public WorkerInfo[] Workers { get; protected set; }

        /// <summary>
        /// These counts treat a null or empty Workers array as zero, whereas Update itself needs
        /// Workers to be set.
        /// </summary>
        public int MaxCount { get { return !Workers.IsNullOrEmpty() ? Workers.Length : 0; } }

        public int AvailableWorkersCount
        {
            get { return GetRegular() + GetAdditional().Count; }
        }

        public int BusyWorkersCount
        {
            // A busy slot counts only while its scene object is set.
            get { return !Workers.IsNullOrEmpty() ? Workers.Count(w => w.State == WorkerInfo.WorkerState.Busy && w.SceneObject != null) : 0; }
        }

        public abstract Resources GetWorkerNextPrice();

        public abstract int GetRegular();

        public abstract List<DateTime> GetAdditional();

        public abstract List<int> AdditionalWorkerIds { get; }

        protected abstract SceneObject[] InProgress();

        protected virtual Resources GetPrice()
        {
            return null;
        }

        protected abstract bool TimeValidationEnabled();

        protected virtual bool IsNeedWorker(SceneObject so)
        {
            return true;
        }

        public void Update()
        {
            Resources workerPrice = GetPrice();
            List<DateTime> additional = GetAdditional();
            int initial = GetRegular();
            int gemAdditional = additional.Count;
            int workerCount = Workers.Length;

            // Slots are laid out as regular, then additional, then disabled, so the array must
            // hold at least GetRegular() plus the additional count or indexing throws. Example: 2
            // regular, one additional until t, and 4 slots give Ready, Ready, Ready until t,
            // Disabled.
            for (int i = 0; i < initial; i++)
                Workers[i].SetState(WorkerInfo.WorkerState.Ready);

            for (int i = initial; i < workerCount; i++)
                Workers[i].SetState(WorkerInfo.WorkerState.Disabled, price: workerPrice);

            for (int i = initial; i < initial + gemAdditional; i++)
            {
                DateTime until = additional[i - initial];
                Workers[i].SetState(WorkerInfo.WorkerState.Ready, until: until);
            }

            SceneObject[] objects = InProgress();
            // Sorts in place by finish time, latest first, so later-finishing objects choose
            // workers first; every object needs a finish time, because Value throws on an empty
            // Nullable.
            Array.Sort(objects, (left, right) =>
            {
                var start = left.ConstructionInfo.ConstructionFinishTime.Value;
                return right.ConstructionInfo.ConstructionFinishTime.Value.CompareTo(start);
            });

            for (int i = 0; i < objects.Length; i++)
            {
                SceneObject so = objects[i];
                if (IsNeedWorker(so))
                {
                    WorkerInfo worker = GetReadyRegular() ??
                                        GetReadyTemporary(so.ConstructionInfo.ConstructionFinishTime.Value) ??
                                        GetDisabled();
                    // Reached when no slot fits, for instance when time validation is on and no
                    // ready temporary worker lasts until the finish time.
                    if (worker == null)
                        throw new ArgumentException("Worker");
                    if (worker.State == WorkerInfo.WorkerState.Ready)
                        worker.SetState(WorkerInfo.WorkerState.Busy, so);
                    if (worker.State == WorkerInfo.WorkerState.Disabled)
                        worker.SetState(WorkerInfo.WorkerState.Busy, so, null, null, true);
                }
            }
            OnChanged.Enqueue();
        }

        private WorkerInfo GetReadyRegular()
        {
            return Workers.FirstOrDefault(w => !w.IsTemporary() && w.State == WorkerInfo.WorkerState.Ready);
        }

        /// <summary>
        /// Among ready temporary workers lasting at least until the given time, picks the one that
        /// expires soonest; with time validation off it takes the first ready one regardless of
        /// expiry.
        /// </summary>
        private WorkerInfo GetReadyTemporary(DateTime until)
        {
            WorkerInfo needed = null;
            DateTime nearest = DateTime.MaxValue;
            foreach (var worker in Workers)
            {
                if (!worker.IsTemporary() || worker.State != WorkerInfo.WorkerState.Ready)
                    continue;
                if (!TimeValidationEnabled())
                    return worker;
                if (worker.Until.Value < until)
                    continue;
                if (worker.Until.Value < nearest)
                {
                    needed = worker;
                    nearest = worker.Until.Value;
                }
            }
            return needed;
        }

        private WorkerInfo GetDisabled()
        {
            // Disabled slots serve as overflow only when time validation is off.
            if (TimeValidationEnabled())
                return null;
            return Workers.FirstOrDefault(w => w.State == WorkerInfo.WorkerState.Disabled);
        }
    }
}
