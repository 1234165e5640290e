/*
 * Shows a prioritised series of forms and popups, one at a time, when the main scene loads. A
 * static queue of AutoOpenQuery objects is built once and ordered by descending Priority. On a
 * Main or MainSync scene load, queries are taken from the queue until one of them opens something.
 * When no form chain, popup or alert is left open, the next query is tried. Once the queue is
 * empty, ConditionsSatisfied is set and every handler is removed. The same scene load also
 * consumes a pending map jump stored by GoToSectorOnMainScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class AutoFirstOpenContext : RefreshableContext
    {
        /// <summary>
        /// Static, so a jump requested before this context exists is kept. TryGoToMap uses it once,
        /// on the next Main or MainSync scene load, and then clears the flag.
        /// </summary>
        private static bool _goToSector;
        private static MapPos _goToMapPos;

        /// <summary>
        /// Static, so later instances reuse the queue built by the first one. They rebuild it only
        /// when AppModel.Launch.ForceAutoOpen is set.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// Per instance and set by PreventAutoStart. While true, TryOpen(user) does nothing,
        /// although a pending map jump still runs.
        /// </summary>
        private bool _autoStartDenied;
        public readonly BoolProperty ConditionsSatisfied = new BoolProperty();

        /// <summary>
        /// Static and shared by every instance, so IsContains and IsConditionsSatisfied see the
        /// same pending queries. A query leaves the queue when it is tried, whether it opened or
        /// not.
        /// </summary>
        public static readonly Queue<AutoOpenQuery> QueryQueue = new Queue<AutoOpenQuery>();

        /// <summary>
        /// Becomes true as soon as the last query is dequeued, even while its form may still be on
        /// screen. It is also true right after PreventAutoStart empties the queue.
        /// </summary>
        public static bool IsConditionsSatisfied => QueryQueue.Count == 0;

        public AutoFirstOpenContext()
        {
            if (_initialized && !AppModel.Launch.ForceAutoOpen)
                return;
            
            LogicInit();
        }

        protected void LogicInit()
        {
            QueryQueue.Clear();
            var requiredQueries = GetRequiredForms() as IEnumerable<AutoOpenQuery>;
            requiredQueries = requiredQueries.Concat(GetRequiredPopup());

            // OrderByDescending is stable, so equal priorities keep their concatenation order.
            // With the default forms the order is boost offer 1000, offer 100, news 5, treasure
            // box 4, aggressive pack 3, VIP 2, Bluelight 1.
            foreach (var query in requiredQueries.OrderByDescending(q => q.Priority))
            {
                QueryQueue.Enqueue(query);
            }
            _initialized = true;
            // Clearing ForceAutoOpen makes the forced rebuild apply to one construction only.
            AppModel.Launch.ForceAutoOpen = false;
        }

        private IEnumerable<AutoOpenQuery> GetRequiredForms()
        {
            // A query parsed from deeplink data replaces the three default form queries. The popup
            // queries are still added after it.
            var tryParseQueryFromData = AppViewModel<DeeplinkHelper>.Impl.TryParseQueryFromData();
            
            if (tryParseQueryFromData != null)
            {
                var query = tryParseQueryFromData.GetQuery();
                if (query != null)
                {
                    return new[] {query};
                }
            }

            return new List<AutoOpenQuery>
            {
                new AutoOpenNewsFormQuery(),
                new AutoOpenTreasureBoxFormQuery(),
                new AutoOpenAgressivePackFormQuery(),
            };
        }
        private IEnumerable<AutoOpenQuery> GetRequiredPopup()
        {
            return new List<AutoOpenQuery>
            {
                new AutoOpenAttackDefenseBoostItemPopupQuery(),
                new AutoOpenOfferPopupQuery(),
                new AutoOpenVipPopupQuery(),
                new AutoOpenBluelightPopupQuery(),                
            };
        }

        protected override void OnEnabled()
        {
            // Scene load starts the series. Form, popup and alert changes advance it after
            // something that was opened has closed.
            AppViewModel.OnSceneLoaded += TryOpen;
            AppViewModel.Forms.FormsChainOpened.OnChange += CheckClosedForms;
            AppViewModel.Popups.PopupChanged += CheckClosedPopups;
            AppViewModel.Alerts.PopupChanged += CheckClosedPopups;
        }
        protected override void OnDisabled()
        {
            UnSubscribe();
        }

        private void UnSubscribe()
        {
            AppViewModel.OnSceneLoaded -= TryOpen;
            AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
            AppViewModel.Popups.PopupChanged -= CheckClosedPopups;
            AppViewModel.Alerts.PopupChanged -= CheckClosedPopups;
        }

        /// <summary>
        /// Only clears the denial. A queue emptied by PreventAutoStart stays empty until LogicInit
        /// runs again.
        /// </summary>
        public void Reset()
        {
            _autoStartDenied = false;
        }

        public void PreventAutoStart()
        {
            _autoStartDenied = true;
            QueryQueue.Clear();
        }

        private void TryOpen()
        {
            // Nothing happens while the app is inactive. The handler stays subscribed, so a later
            // scene load can still start the series.
            if (!AppModel.IsActive)
                return;

            switch (AppViewModel.AppView.CurrentScene)
            {
                case SceneId.Main:
                case SceneId.MainSync:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        TryOpen(user);
                        TryGoToMap();
                    }

                    // Unsubscribed only after a main scene, so other scene loads leave the handler
                    // in place for the next main scene.
                    AppViewModel.OnSceneLoaded -= TryOpen;
                    break;
            }
        }

        /// <summary>
        /// Recursive: each call dequeues one query. A query that fails is discarded and the next
        /// one is tried. At most one call per queued query plus a final empty-queue check, so depth
        /// is bounded by the queue length.
        /// </summary>
        private void TryOpen(UserReadGuard user)
        {
            if (_autoStartDenied)
                return;

            if (IsConditionsSatisfied)
            {
                CheckConditionsSatisfaction();
                return;
            }

            var query = QueryQueue.Dequeue();

            // Stops after something opens. The close handlers below resume the queue when no form,
            // popup or alert remains open.
            if (query.TryOpen(user))
                return;

            TryOpen(user);
        }

        private void TryGoToMap()
        {
            if (!_goToSector)
                return;

            _goToSector = false;
            AppViewModel<MainSceneManager>.Impl.OpenMap(_goToMapPos);
        }

        public static void GoToSectorOnMainScene(MapPos mapPos)
        {
            _goToSector = true;
            _goToMapPos = mapPos;
        }

        private void CheckConditionsSatisfaction()
        {
            // The property follows the queue state. Handlers are removed only when it reads as
            // satisfied.
            ConditionsSatisfied.Set(IsConditionsSatisfied);
            
            if (ConditionsSatisfied)
                UnSubscribe();
        }

        private void CheckClosedForms()
        {
            // Waits until the whole form chain has closed, so a queued item never opens on top of
            // a form.
            if (!AppModel.IsActive || AppViewModel.Forms.FormsChainOpened)
                return;

            if (!IsConditionsSatisfied)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                    TryOpen(user);
            }
            else
            {
                // Removes this handler itself as well, because CheckConditionsSatisfaction
                // unsubscribes only when ConditionsSatisfied reads as true.
                AppViewModel.Forms.FormsChainOpened.OnChange -= CheckClosedForms;
                CheckConditionsSatisfaction();
            }
        }

        private void CheckClosedPopups(Core.ViewModel.Common.Navigation.IPopupState state)
        {
            // Proceeds only when neither a popup nor an alert is open. Alerts count because the
            // VIP query opens through Alerts.
            if (!AppModel.IsActive || AppViewModel.Popups.OpenedPopupType != null || AppViewModel.Alerts.OpenedPopupType != null)
                return;

            if (!IsConditionsSatisfied)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                    TryOpen(user);
            }
            else
            {
                AppViewModel.Popups.PopupChanged -= CheckClosedPopups;
                AppViewModel.Alerts.PopupChanged -= CheckClosedPopups;
                CheckConditionsSatisfaction();
            }
        }

        /// <summary>
        /// Checks only queries still waiting. A query already dequeued, shown or not, no longer
        /// counts.
        /// </summary>
        public static bool IsContains(FormType type)
        {
            return QueryQueue.Any(q =>
            {
                var formQuery = q as AutoOpenFormQuery;
                return formQuery != null && formQuery.Type == type;
            });
        }

        public static bool IsContains(PopupType type)
        {
            return QueryQueue.Any(q =>
            {
                var formQuery = q as AutoOpenPopupQuery;
                return formQuery != null && formQuery.Type == type;
            });
        }
    }
}
