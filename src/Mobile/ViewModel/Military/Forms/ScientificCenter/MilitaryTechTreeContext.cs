/*
 * Builds the view model for one military technology tree tab: it lays out the tab's technologies
 * in a grid of three-slot rows and works out which connector lines between them are lit. On
 * Initialize, InitializeTree fills TechTreeRows from static data, and InitializeRoutes mirrors
 * those rows into a linked grid of RoutesTreeItem nodes and attaches each node's route groups. On
 * every Refresh (subscribed to technology changes), each element context re-reads the user's
 * technologies, then RefreshRoutes clears, recomputes and pushes the connector flags.
 * InitializeRoutes reads TechTreeRows, so InitializeTree must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Core.Dependencies.Logging;

namespace Assets.Mobile.ViewModel.Military.Forms.ScientificCenter
{
    public class MilitaryTechTreeContext : RefreshableContext
    {
        /// <summary>
        /// Grid of route nodes, one list per row of TechTreeRows and in the same order, with three
        /// nodes per row.
        /// </summary>
        protected List<List<RoutesTreeItem>> Routes = new List<List<RoutesTreeItem>>();

        public readonly ContextList<TreeRowSettableContext<TreeElement, MilitaryTechTreeElementContext>> TechTreeRows
            = new ContextList<TreeRowSettableContext<TreeElement, MilitaryTechTreeElementContext>>();

        public readonly IntProperty ScrollIndex = new IntProperty();
        public readonly IntProperty TechnologyId = new IntProperty();
        public readonly IntProperty DevelopedLevelsSum = new IntProperty();
        public readonly IntProperty AllLevelsSum = new IntProperty();
        public readonly BoolProperty AllDeveloped = new BoolProperty();
        public readonly BoolProperty ResetVloc = new BoolProperty();
        public readonly BoolProperty ShowBonusInfo = new BoolProperty();

        /// <summary>
        /// Tab this tree shows; its numeric value is mapped through _treeTabsDictionary to the tree
        /// id in static data.
        /// </summary>
        private readonly ScientificCenterContext.Tab _tab;

        /// <summary>
        /// Maps tab numbers 0 to 4 onto the same tree ids; any other tab value throws
        /// KeyNotFoundException on lookup.
        /// </summary>
        private readonly Dictionary<int, int> _treeTabsDictionary = new Dictionary<int, int>
        {
            {0, 0},
            {1, 1},
            {2, 2},
            {3, 3},
            {4, 4}
        };

        public MilitaryTechTreeContext(ScientificCenterContext.Tab tab)
        {
            _tab = tab;
        }

        // Logger instance for this class
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnEnabled()
        {
            ShowBonusInfo.Set(false);
        }

        protected override void Initialize(UserReadGuard user)
        {
            InitializeTree();
            InitializeRoutes();
            // Runs after InitializeTree, so when no TechnologyId is set, the last researched tech
            // replaces any quest scroll target set there.
            if (TechnologyId == 0)
            {
                ScrollIndex.Set(user.Technologies.LastResearchedTech());
            }
            if (AppModel.Settings.Features.TriggersEnabled)
            {
                AppModel.Triggers.TechTreeOpened();
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Any change to the user's technologies triggers Refresh.
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            RefreshAllTechnologies(user);
            RefreshRoutes();
            // Only a technology requested from outside (a positive TechnologyId) moves the scroll
            // on refresh.
            if (TechnologyId > 0)
                SetScrollIndex();
        }

        protected override void OnDisabled()
        {
            // Clears the requested technology and scroll so the next opening starts without a
            // target.
            TechnologyId.Set(0);
            ScrollIndex.Set(-1);
        }

        private void SetScrollIndex()
        {
            if (StaticData.Current == null) return;
            // The scroll index is the element's 1-based Y turned into a 0-based row; if the id
            // appears more than once, the last match wins.
            var tabId = _treeTabsDictionary[(int)_tab];
            foreach (var element in StaticData.Current.TechnologiesByTree[tabId])
            {
                if (element.TypeId == TechnologyId)
                {
                    ScrollIndex.Set(element.Y - 1);
                }
            }
        }

        public void RefreshStatistics(UserReadGuard user)
        {
            // Counts only this tab's elements with a TypeId of 0 or more that the user actually
            // owns (nulls are dropped next). For example, 10 owned techs with 7 at level above
            // zero give 7 of 10 and AllDeveloped false; with none owned, 0 equals 0, so
            // AllDeveloped is true.
            var elements = StaticData.Current.TechnologyTreeData.Where(element => _treeTabsDictionary[(int) _tab] == (int) element.TechnologyTreeId && element.TypeId > -1).Select(element => user.Technologies[element.TypeId]);
            var items = elements.Where(o => o != null).ToArray();
            var totalFinalsCount = items.Count(o => o.Level > 0);
            var allFinalsCount = items.Count();
            DevelopedLevelsSum.Set(totalFinalsCount);
            AllLevelsSum.Set(allFinalsCount);
            AllDeveloped.Set(totalFinalsCount == allFinalsCount);
        }

        /// <summary>
        /// Three passes: reset every flag, replay each active route to set flags along its path,
        /// then copy the flags into the element contexts.
        /// </summary>
        private void RefreshRoutes()
        {
            //чистим пути
            foreach (var routesRow in Routes)
            {
                foreach (var item in routesRow.Where(item => item.Data != null))
                {
                    item.Left = false;
                    item.Right = false;
                    item.Top = false;
                    item.Bottom = false;
                    item.Square = false;
                }
            }

            //Разбираем массивы путей
            foreach (var routesRow in Routes)
            {
                foreach (var item in routesRow.Where(item => item.Data != null && item.Data.Type != null && item.Routes != null))
                {
                    // A route's key is the id of the technology it comes from; only routes whose
                    // source is no longer missing get drawn.
                    var pairs = item.Routes.Routes.Where(pair => CheckRouteIsActive(item, pair.Key));
                    foreach (var pair in pairs)
                    {
                        // ToArray gives CheckRoute its own copy, because CheckRoute zeroes entries
                        // as it consumes them.
                        CheckRoute(item, pair.Value.ToArray());
                    }
                }
            }

            //Модифицируем вьюмодели
            foreach (var routesRow in Routes)
            {
                foreach (var item in routesRow.Where(item => item.Data != null))
                {
                    item.Data.BottomIsActive.Set(item.Bottom);
                    item.Data.TopIsActive.Set(item.Top);
                    item.Data.LeftIsActive.Set(item.Left);
                    item.Data.RightIsActive.Set(item.Right);
                    item.Data.SquareIsActive.Set(item.Square);
                }
            }
        }

        /// <summary>
        /// One grid cell's connector state: which sides and the centre square are lit, its left,
        /// top and right neighbours, its element context (null for empty cells) and its route
        /// groups.
        /// </summary>
        protected class RoutesTreeItem
        {
            public bool Left, Right, Top, Bottom, Square;

            public RoutesTreeItem LeftData, TopData, RightData;

            public MilitaryTechTreeElementContext Data;

            public RoutesGroup Routes = new RoutesGroup();

            public override string ToString()
            {
                return Data == null ? "Empty" : string.Format("{0}: {1}", Data.TechId.Value, Data.Name.Value);
            }
        }

        /// <summary>
        /// Opens its own user read for each call and returns false when the cell is empty or the
        /// user lacks the technology.
        /// </summary>
        private bool CheckRouteIsActive(RoutesTreeItem routesTreeItem, int requiredId)
        {
            var context = routesTreeItem.Data;
            if (context == null) return false;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var sceneObject = user.Technologies[context.Type.Id];
                if (sceneObject == null) return false;
                return sceneObject.Buyable.MissingObjects == null || sceneObject.Buyable.MissingObjects.All(o => o.TypeId != requiredId);
            }
        }

        /// <summary>
        /// Walks a route from item, popping one direction at a time and marking both the side it
        /// leaves and the matching side of the neighbour it enters, then recursing from there. The
        /// recursion consumes the rest of the shared array, so the outer loop ends when it returns.
        /// Example: for [Left, Top], item.Left is set; since the next part is Top, the left
        /// neighbour gets Top, Right and Square; the recursion then pops Top and marks that
        /// neighbour's upper cell Bottom and Square.
        /// </summary>
        private static void CheckRoute(RoutesTreeItem item, int[] route)
        {
            Direction part;
            while ((part = PopFirstRoutePart(route)) != Direction.None)
            {
                switch (part)
                {
                    case Direction.None:
                        break;
                    case Direction.Top:
                        if (item.TopData == null)
                            break;
                        var topLeft = PickFirstRoutePart(route);
                        // A path that ends here or keeps going up extends the entered cell's top
                        // line; a sideways turn does not.
                        if (topLeft == Direction.None || topLeft == Direction.Top)
                        {
                            item.TopData.Top = true;
                        }
                        item.TopData.Bottom = true;
                        item.TopData.Square = true;
                        CheckRoute(item.TopData, route);
                        break;
                    case Direction.Left:
                        item.Left = true;
                        if (item.LeftData == null)
                            break;
                        var leftTop = PickFirstRoutePart(route);
                        if (leftTop == Direction.None || leftTop == Direction.Top)
                        {
                            item.LeftData.Top = true;
                        }
                        item.LeftData.Right = true;
                        item.LeftData.Square = true;
                        CheckRoute(item.LeftData, route);
                        break;
                    case Direction.Right:
                        item.Right = true;
                        if (item.RightData == null)
                            break;
                        var rightTop = PickFirstRoutePart(route);
                        if (rightTop == Direction.None || rightTop == Direction.Top)
                        {
                            item.RightData.Top = true;
                        }
                        item.RightData.Left = true;
                        item.RightData.Square = true;
                        CheckRoute(item.RightData, route);
                        break;
                    case Direction.Bottom:
                        // Routes only run up or sideways, so a Bottom step is only logged and
                        // skipped.
                        Log.Error("Bottom state is unavailable. Check code");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the first non-zero entry as a Direction and overwrites it with zero, so later
        /// calls move further along the route.
        /// </summary>
        private static Direction PopFirstRoutePart(int[] route)
        {
            for (int i = 0; i < route.Length; i++)
            {
                if (route[i] == 0)
                    continue;
                var output = route[i];
                route[i] = 0;
                return (Direction)output;
            }
            return Direction.None;
        }

        /// <summary>
        /// Peeks at the next non-zero entry without consuming it; if none remain, it returns zero
        /// cast to Direction.
        /// </summary>
        private static Direction PickFirstRoutePart(IEnumerable<int> route)
        {
            return (Direction)route.FirstOrDefault(i => i != 0);
        }

        protected void InitializeTree()
        {
            if (StaticData.Current == null) return;
            var rows = new List<TreeElement[]>();
            var tabId = _treeTabsDictionary[(int) _tab];
            // Quest target scroll uses Y plus one, while SetScrollIndex uses Y minus one.
            foreach (var element in StaticData.Current.TechnologiesByTree[tabId])
            {
                InitTreeItem(element, rows);
                if (QuestsUtils.QuestTechTypeId != null && element.TypeId == QuestsUtils.QuestTechTypeId)
                {
                    ScrollIndex.Set(element.Y + 1);
                }
            }
            TechTreeRows.Set(rows);
            // The quest target is cleared once this tree has been built.
            QuestsUtils.QuestTechTypeId = null;
        }

        private void InitializeRoutes()
        {
            CreateRoutesTree();
            CreateRoutes();
            foreach (var row in TechTreeRows)
            {
                foreach (var context in row)
                {
                    // Any element refresh marks this context dirty, so its routes and statistics
                    // get recomputed.
                    context.OnRefresh += refreshed => MarkAsDirty();
                }
            }
        }

        /// <summary>
        /// X and Y are 1-based. Rows are added as empty three-slot arrays until index y exists, so
        /// gaps in Y leave all-null rows; an X outside 1 to 3 throws.
        /// </summary>
        protected static void InitTreeItem(TreeElement treeElement, List<TreeElement[]> rows)
        {
            var x = treeElement.X - 1;
            var y = treeElement.Y - 1;
            while (rows.Count <= y)
                rows.Add(new TreeElement[3]);
            rows[y][x] = treeElement;
        }

        public void Reset()
        {
            ScrollIndex.Set(-1);
            // Toggled rather than set so that every call changes the value and notifies listeners.
            ResetVloc.Set(!ResetVloc);
        }

        /// <summary>
        /// Links each node to its row neighbours and to the node in the same column of the previous
        /// row, which serves as its TopData. Indexing 0 to 2 relies on every row holding three
        /// contexts.
        /// </summary>
        private void CreateRoutesTree()
        {
            foreach (var row in TechTreeRows)
            {
                var routesRow = new List<RoutesTreeItem>();
                foreach (var context in row)
                {
                    AddRouteItem(context, routesRow);
                }
                Routes.Add(routesRow);

                var topLeft = routesRow[0];
                var topMiddle = routesRow[1];
                var topRight = routesRow[2];

                topLeft.RightData = topMiddle;

                topMiddle.LeftData = topLeft;
                topMiddle.RightData = topRight;

                topRight.LeftData = topMiddle;

                if (Routes.Count > 1)
                {
                    var middle = Routes[Routes.Count - 2];
                    topLeft.TopData = middle[0];
                    topMiddle.TopData = middle[1];
                    topRight.TopData = middle[2];
                }
            }
        }

        /// <summary>
        /// Seeds the side flags from the element's drawn parts; RefreshRoutes resets them later for
        /// cells that have data. Data stays null when the context is not a military element.
        /// </summary>
        private static void AddRouteItem(ThreeElementContext ctx, ICollection<RoutesTreeItem> routesRow)
        {
            ctx.RefreshRoutes();
            routesRow.Add(new RoutesTreeItem
                {
                    Left = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.Left),
                    Right = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.Right),
                    Top = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.Top),
                    Bottom = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.Bottom),
                    Data = ctx as MilitaryTechTreeElementContext
                });
        }

        protected void CreateRoutes()
        {
            foreach (var route in Routes)
            {
                foreach (var routeItem in route.Where(item => item.Data != null && item.Data.Type != null))
                {
                    // Cells with no matching static element keep the empty RoutesGroup they were
                    // created with.
                    var element = StaticData.Current.TechnologyTreeData.FirstOrDefault(e => e.TypeId == routeItem.Data.TechId);
                    if (element != null)
                    {
                        routeItem.Routes = element.Routes;
                    }
                }
            }
        }

        private void RefreshAllTechnologies(UserReadGuard user)
        {
            foreach (var row in TechTreeRows)
            {
                foreach (var element in row)
                {
                    RefreshTechnology(user, element);
                }
            }
        }

        private void RefreshTechnology(UserReadGuard user, TechTreeElementContext context)
        {
            if (context.Type == null)
                return;
            var buildingObject = user.Technologies[context.Type.Id];
            if (buildingObject == null)
                return;
            // Looks the context up again by type id in all rows, and only that match receives the
            // user's values.
            var ctx = FindTechTreeElementContext(buildingObject.TypeId);
            if (ctx != null) ctx.SetValues(user);
        }

        private TechTreeElementContext FindTechTreeElementContext(int typeId)
        {
            foreach (var row in TechTreeRows)
            {
                foreach (var element in row)
                {
                    if (element.Type != null && element.Type.Id == typeId) return element;
                }
            }            
            return null;
        }

        public void OpenBonusInfo()
        {
            // Shows or hides the bonus info on each call; OnEnabled always starts hidden.
            ShowBonusInfo.Set(!ShowBonusInfo.Value);
        }

    }
}
