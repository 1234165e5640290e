using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics
{
    public class AllianceTacticsWrapper : AllianceTacticsWrapperReadOnly
    {
        public AllianceTacticsWrapper(User user, UserWrapper userWrapper, AllianceWrapperReadOnly allianceWrapper)
            : base(user, userWrapper, allianceWrapper)
        {
            EffectiveBonusesHistory = new List<HistoryItem>();
            HistoryDeltas = new List<HistoryDelta>();
        }

        /// <summary>
        /// When the next pending bonus change takes effect; null when none is pending.
        /// </summary>
        public DateTime? NextHistoryDeltaTime
        {
            get { return HistoryDeltas.Count == 0 ? (DateTime?)null : HistoryDeltas.Min(d => d.Time); }
        }

        /// <summary>
        /// Takes the bonus history and the pending changes the server sent.
        /// </summary>
        public void Update(AllianceTacticsNormalizableData data)
        {
            EffectiveBonusesHistory = data.HistoryItems ?? new List<HistoryItem>();
            HistoryDeltas = data.HistoryDeltas ?? new List<HistoryDelta>();
            OnChanged.Enqueue();
        }
    }
}
