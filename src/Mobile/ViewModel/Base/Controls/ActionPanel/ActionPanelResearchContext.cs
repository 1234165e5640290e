/*
 * Research tab of the action panel. It refreshes on researcher and technology changes, reports the
 * research that will finish soonest as its nearest progress, and builds a badge of busy workers
 * over enabled workers.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.ViewModel.Common.Contextes;
using System;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelResearchContext : BaseActionPanelTabContext
    {
        public readonly Core.ViewModel.Common.Contextes.Core.ContextList<BaseActionPanelResearchItemContext> Items = new Core.ViewModel.Common.Contextes.Core.ContextList<BaseActionPanelResearchItemContext>();

        public ActionPanelResearchContext()
        {

        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Researchers.OnChanged);
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override ProgressInfo GetNearest(UserReadGuard user)
        {
            // Considers only workers whose scene object has a construction in progress and takes
            // the one with the least time left; returns null when none qualifies.
            var info = user.Researchers.Workers
                        .Where(w => w.SceneObject != null && IsObjectInProgress(w.SceneObject.ConstructionInfo))
                        .OrderBy(w => w.SceneObject.ConstructionInfo.LeftTime)
                        .Select(w => w.SceneObject.ConstructionInfo)
                        .FirstOrDefault();
            return info == null ? null : new ConstructionProgressInfo(info);
        }

        protected override string GetBage(UserReadGuard user)
        {
            var used = 0;
            var total = 0;

            // Disabled workers count toward neither number. Every other state adds to total, but only
            // Busy adds to used, e.g. two busy plus one other gives "2/3".
            foreach (var worker in user.Researchers.Workers)
            {
                if (worker.State == Core.Model.Gameplay.Users.WorkerInfo.WorkerState.Busy)
                    used++;
                if (worker.State != Core.Model.Gameplay.Users.WorkerInfo.WorkerState.Disabled)
                    total++;
            }

            return string.Format("{0}/{1}", used, total);
        }
    }
}
