/*
 * Research-worker mapper. The project map gives each slot a tech-process type, and each slot gets
 * the first worker that fits that type and that no earlier slot has taken. The constructor copies
 * the map and rejects one shorter than the wrapper's MaxCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ReserchersWorkerIndexMapper : BaseWorkerIndexMapper
    {
        private readonly List<int> _projectMap;

        public ReserchersWorkerIndexMapper(UserReadGuard user, IEnumerable<int> projectMap)
            : base(ConstructionWorkerHelper.WorkerTypes.ResearchWorker)
        {
            _projectMap = new List<int>(projectMap);

            var wrapper = GetWrapper(user);
            if (_projectMap.Count < wrapper.MaxCount)
                throw new ArgumentException("Invalid map!");
        }

        /// <summary>
        /// Each call rebuilds the assignment from slot 0, so a slot's worker depends on every
        /// earlier slot. Example: map [Update, Research], worker A discovering at level 0, worker B
        /// idle: slot 0 skips A (level 0) and takes B, and slot 1 takes A. Only the shorter of the
        /// map and the Workers array is walked.
        /// </summary>
        public override WorkerInfo GetWorkerInfo(UserReadGuard user, int index)
        {
            var wrapper = GetWrapper(user);
            var count = Math.Min(_projectMap.Count, wrapper.Workers.Length);
            if (index < 0 || index >= count)
                return null;

            var mappedWorkers = new List<WorkerInfo>();
            for(int i = 0; i < count;++i)
            {
                var tt = (TechProcessType)_projectMap[i];
                var worker = wrapper.Workers.FirstOrDefault(x => IsFittingType(x, tt) && !mappedWorkers.Contains(x));

                if (i == index)
                    return worker;
                mappedWorkers.Add(worker);
            }
            return null;
        }

        /// <summary>
        /// An idle worker, or one without a scene object, fits any type. A job in progress fits
        /// Research always, Discovering only at construction level 0 and Update only above level 0;
        /// any other type does not fit.
        /// </summary>
        private static bool IsFittingType(WorkerInfo worker, TechProcessType type)
        {
            if (worker == null || worker.SceneObject == null)
                return true;

            var ci = worker.SceneObject.ConstructionInfo;
            if (ci == null || !ci.IsInProgress)
                return true;

            switch (type)
            {
                case TechProcessType.Research:
                    return true;
                case TechProcessType.Discovering:
                    return ci.Level == 0;
                case TechProcessType.Update:
                    return ci.Level > 0;
            }
            return false;
        }
    }
}
