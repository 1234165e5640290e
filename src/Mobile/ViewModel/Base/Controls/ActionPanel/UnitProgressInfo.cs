/*
 * Reads progress from a Unit. When the unit or its progress is missing, progress falls back to 0
 * rather than null, while the remaining time stays null.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class UnitProgressInfo : ProgressInfo
    {
        private readonly Unit _unit;

        public UnitProgressInfo(Unit unit)
        {
            _unit = unit;
        }

        public override TimeSpan? GetLeftTime()
        {
            return _unit == null || _unit.LeftTime == null ? (TimeSpan?)null : _unit.LeftTime.Value;
        }

        public override int? GetProgress()
        {
            return _unit == null || _unit.Progress == null ? 0 : _unit.Progress.Value;
        }
    }
}
