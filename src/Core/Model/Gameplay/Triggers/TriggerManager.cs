/*
 * Queues client trigger events, sends them to the server in batches, and caches the trigger packs
 * the server returns. Each event method adds one event when triggers are enabled. SendEvents later
 * takes the queue, holds back types sent within the last minute, and runs one SendTriggerEventsCmd
 * at a time. A single lock guards the queue and the pack cache, and Clear empties all state and
 * aborts any send in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Triggers.Commands;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Network.GameServer;
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Triggers
{
    public class TriggerManager
    {
        private readonly List<TriggerEvent> _events;
        /// <summary>
        /// Records the last send time for each event type, keyed by the type cast to int; it drives
        /// the one-minute hold in GetEventsToSend.
        /// </summary>
        private readonly Dictionary<int, DateTime> _lastSentByEventType;
        private readonly Dictionary<int, TriggerPack> _triggerPackById;

        private readonly TimeSpan _timeout = TimeSpan.FromMinutes(1);
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the send in flight; while it is non-null, SendEvents does nothing.
        /// </summary>
        private volatile IGameCmd _cmd;

        public bool Enabled
        {
            get { return AppModel.Settings.Features.TriggersEnabled; }
        }

        public TriggerManager()
        {
            _events = new List<TriggerEvent>();
            _lastSentByEventType = new Dictionary<int, DateTime>();
            _triggerPackById = new Dictionary<int, TriggerPack>();
        }

        public void SendEvents(UserReadGuard user)
        {
            if (user == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            if (_cmd != null)
            {
                return;
            }

            DateTime now = AppModel.ServerTime.UtcNow;

            List<TriggerEvent> events = GetEventsToSend(now);
            if (events.Count == 0)
            {
                return;
            }

            SendTriggerEventsCmd cmd = new SendTriggerEventsCmd(events);
            // The callback given to IfFinished sets _cmd back to null, so a later SendEvents call
            // can start a new batch.
            _cmd = cmd.IfFinished((c) => _cmd = null);

            // Send times are stamped before Execute, so each sent type is held back for a minute
            // from now.
            foreach (var e in events)
            {
                _lastSentByEventType[(int)e.EventType] = now;
            }

            // Sent events leave the queue before the command runs, and nothing here puts them
            // back.
            RemoveEvents(events);
            cmd.Execute();
        }

        public void Clear()
        {
            lock (_lock)
            {
                _events.Clear();
                _lastSentByEventType.Clear();
                _triggerPackById.Clear();

                // _cmd is set to null before Abort, so an aborted send no longer blocks
                // SendEvents.
                var cmd = _cmd;
                if (cmd != null)
                {
                    _cmd = null;
                    cmd.Abort();
                }
            }
        }

        public void NoPurchaseBankVisit()
        {
            if (!Enabled)
            {
                return;
            }

            double goldMoney;
            int workersCount;
            // User values are read inside the guard and copied into locals, so the event holds a
            // snapshot taken at this call.
            using (var user = AppModel.ReadUser())
            {
                goldMoney = user.Resources.Raw.GoldMoney;
                workersCount = user.Workers.AvailableWorkersCount;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.NoPurchasesBankVisit, workersCount, goldMoney));
        }

        public void BattleReportsVisit()
        {
            if (!Enabled)
            {
                return;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.BattleReportOpened));
        }

        public void OtherTechIsInProgress()
        {
            if (!Enabled)
            {
                return;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.BoostResearch));
        }

        public void NotEnoughConstructionWorkers()
        {
            if (!Enabled)
            {
                return;
            }

            int workersCount;
            using (var user = AppModel.ReadUser())
            {
                workersCount = user.Workers.AvailableWorkersCount;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.OutOfWorkers, workersCount));
        }

        public void TechTreeOpened()
        {
            if (!Enabled)
            {
                return;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.TechTreeOpened));
        }

        public void SkillTreeOpened()
        {
            if (!Enabled)
            {
                return;
            }

            AddEvent(new TriggerEvent(AppModel.UserId, TriggerEventType.SkillTreeOpened));
        }

        private List<TriggerEvent> GetEventsToSend(DateTime time)
        {
            List<TriggerEvent> events;
            lock (_lock)
            {
                events = _events.ToList();
            }

            // With the one-minute timeout, a type last sent at T is held at T plus 30 seconds and
            // passes at T plus 61 seconds. At exactly T plus 60 it is still held, because the
            // comparison is strict.
            return events.Where(e =>
            {
                int type = (int)e.EventType;
                DateTime lastTime;
                if (!_lastSentByEventType.TryGetValue(type, out lastTime))
                {
                    return true;
                }
                return lastTime.Add(_timeout) < time;
            }).ToList();
        }

        private void AddEvent(TriggerEvent triggerEvent)
        {
            lock (_lock)
            {
                _events.Add(triggerEvent);
            }
        }

        private void RemoveEvents(IEnumerable<TriggerEvent> events)
        {
            lock (_lock)
            {
                foreach (var triggerEvent in events)
                {
                    // Remove drops the first match. TriggerEvent does not override Equals, so each
                    // sent instance is matched by reference.
                    _events.Remove(triggerEvent);
                }
            }
        }

        public TriggerPack GetPackById(int id)
        {
            TriggerPack p;
            lock (_lock)
            {
                _triggerPackById.TryGetValue(id, out p);
            }

            return p;
        }

        public List<int> GetKnownPackIds()
        {
            List<int> ids;
            lock (_lock)
            {
                ids = _triggerPackById.Keys.ToList();
            }

            return ids;
        }

        public void UpdatePacks(List<TriggerPack> packs)
        {
            // A null or empty list leaves the cache unchanged, and packs are never removed here;
            // only Clear empties the cache.
            if (packs == null || packs.Count == 0)
            {
                return;
            }

            lock (_lock)
            {
                foreach (var triggerPack in packs)
                {
                    // A repeated id overwrites the stored pack, so the last one in the list wins.
                    _triggerPackById[triggerPack.TriggerPackId] = triggerPack;
                }
            }
        }

        public TriggerPackageType GetTriggerPackageType(int triggerPackId)
        {
            // Ids above 1000 are first divided by 10, and then the type is id / 10 - 9. For
            // example, 1234 becomes 123, which gives 12 - 9 = 3; 105 gives 1; and 95 gives 0,
            // which returns None.
            if (triggerPackId > 1000)
            {
                triggerPackId /= 10;
            }

            int typeId = triggerPackId / 10 - 10 + 1;
            // Only 1 to 14 and 17 are returned as types; 15, 16 and anything above 17 give None.
            if (typeId < 1 ||
                (typeId > 14 &&
                 typeId != 17))
            {
                // not found
                return TriggerPackageType.None;
            }

            return (TriggerPackageType)typeId;
        }
    }
}
