/*
 * ProgressInfo gives callers one way to ask for remaining time and progress. The construction
 * variant reads both from a ConstructionObjInfo and returns null for each when no info was given.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public abstract class ProgressInfo
    {
        public abstract TimeSpan? GetLeftTime();
        public abstract int? GetProgress();
    }

    public class ConstructionProgressInfo : ProgressInfo
    {
        /// <summary>
        /// May be null; both getters check it on every call.
        /// </summary>
        private readonly ConstructionObjInfo _info;

        public ConstructionProgressInfo(ConstructionObjInfo info)
        {
            _info = info;
        }

        public override TimeSpan? GetLeftTime()
        {
            return _info == null ? null : _info.LeftTime;
        }

        public override int? GetProgress()
        {
            return _info == null ? null : _info.Progress;
        }
    }
}
