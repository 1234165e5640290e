using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Mobile.ViewModel.Nords.Forms.ScientificCenter
{
    /// <summary>
    /// Tech tree that draws connector lines between technologies; each row is treated as exactly
    /// three cells (left, center, right), so every row must hold at least three elements.
    /// </summary>
    public class NordsTechTreeContext : TechTreeContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected enum Direction
        {
            None,
            Top,
            Left,
            Right,
            Bottom,
        }

        /// <summary>
        /// Parallel grid to TechTreeRows: one row of RoutesTreeItem per tree row, in the same
        /// order, built once in InitializeTree.
        /// </summary>
        protected List<List<RoutesTreeItem>> Routes = new List<List<RoutesTreeItem>>();

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            RefreshRoutes();
        }

        /// <summary>
        /// Three passes whose order matters: clear all "In" flags, mark every route leaving an
        /// unlocked technology, then push the result to the view properties. Skipping the clear
        /// would leave lines lit after a technology becomes locked again.
        /// </summary>
        private void RefreshRoutes()
        {
            foreach (var routsRow in Routes)
            {
                foreach (var item in routsRow.Where(item => item.Data != null))
                {
                    item.LeftIn = false;
                    item.RightIn = false;
                    item.TopIn = false;
                    item.BottomIn = false;
                    item.LeftOut = false;
                    item.RightOut = false;
                    item.TopOut = false;
                    item.BottomOut = false;
                }
            }
            {
                foreach (var routsRow in Routes)
                {
                    // Only unlocked cells with a technology start routes, so a line lights only
                    // when its source is reachable.
                    foreach (var item in routsRow.Where(item => item.Data != null && item.Data.Type != null && !(item.Data.IsLocked)))
                    {
                        foreach (var route in item.Routes)
                        {
                            CheckRoute(item, route.ToArray());
                        }
                    }
                }
            }
            {
                foreach (var routsRow in Routes)
                {
                    foreach (var item in routsRow.Where(item => item.Data != null))
                    {
                        item.Data.BottomIsActive.Set(item.BottomIn);
                        item.Data.TopIsActive.Set(item.TopIn);
                        item.Data.LeftIsActive.Set(item.LeftIn);
                        item.Data.RightIsActive.Set(item.RightIn);
                        item.Data.SquareIsActive.Set(item.Square);
                    }
                }
            }
        }

        /// <summary>
        /// Walks one stored route from a cell, lighting each segment it passes. The route array is
        /// consumed in place and shared with the recursive calls, so each direction is taken
        /// exactly once across the whole walk.
        /// </summary>
        private static void CheckRoute(RoutesTreeItem item, params Direction[] route)
        {
            item.Square = true;
            // The starting cell always has Data (the caller filters for it), so its bottom stub is
            // lit.
            if (item.Data != null)
            {
                item.BottomIn = true;
            }

            Direction direction;
            while ((direction = PopFirstRoutePart(route)) != Direction.None)
            {
                switch (direction)
                {
                    case Direction.None:
                        break;
                    case Direction.Top:
                        if (item.TopData != null)
                        {
                            item.TopIn = true;
                            item.TopData.BottomIn = true;
                            item.TopData.Square = true;
                            CheckRoute(item.TopData, route);
                        }
                        break;
                    case Direction.Left:
                        if (item.LeftData != null)
                        {
                            item.LeftIn = true;
                            item.LeftData.RightIn = true;
                            item.LeftData.Square = true;
                            CheckRoute(item.LeftData, route);
                        }
                        break;
                    case Direction.Right:
                        if (item.RightData != null)
                        {
                            item.RightIn = true;
                            item.RightData.LeftIn = true;
                            item.RightData.Square = true;
                            CheckRoute(item.RightData, route);
                        }
                        break;
                    // Routes are built only from Top, Left and Right steps, so Bottom never
                    // appears in a valid route.
                    case Direction.Bottom:
                        Log.Error("Bottom state is unavailable. Check code");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the first unconsumed direction and overwrites it with None; None in the array
        /// therefore means "already walked". Example: [Top, Left] returns Top, leaving [None,
        /// Left].
        /// </summary>
        private static Direction PopFirstRoutePart(params Direction[] route)
        {
            for (var i = 0; i < route.Length; i++)
            {
                if (route[i] == Direction.None) continue;
                var part = route[i];
                route[i] = Direction.None;
                return part;
            }
            return Direction.None;
        }

        /// <summary>
        /// Routes are built after the base tree exists because they read TechTreeRows; every
        /// element is assumed to be a NordsTechTreeElementContext, since GetElementContext creates
        /// them.
        /// </summary>
        protected override void InitializeTree(UserReadGuard user)
        {
            base.InitializeTree(user);

            CreateRoutesTree();
            CreateRoutes();

            foreach (var treeRow in TechTreeRows)
            {
                foreach (var element in treeRow)
                {
                    var context = (NordsTechTreeElementContext) element;
                    // Any element refresh marks the whole tree dirty, so shared connector lines
                    // get recomputed.
                    context.OnRefresh += context1 => MarkAsDirty();
                }
            }
        }

        protected override TechTreeElementContext GetElementContext()
        {
            return new NordsTechTreeElementContext();
        }

        protected override bool CheckIfIsAvailableBlackCrystalsTechnology(SceneObject technology)
        {
            // Only technologies priced in black crystals (price above zero) that are also
            // available qualify.
            return technology != null &&
                   technology.SaleableInfo != null &&
                   technology.SaleableInfo.Price != null &&
                   technology.SaleableInfo.Price.BlackCrystals > 0 &&
                   CheckIfIsAvailable(technology);
        }

        /// <summary>
        /// Neighbours are linked only when the cell declares the matching incoming connector, so a
        /// route can cross only drawn connectors. Top links use the row added just before, which is
        /// the row above.
        /// </summary>
        private void CreateRoutesTree()
        {
            foreach (var treeRow in TechTreeRows)
            {
                var routesRow = new List<RoutesTreeItem>();
                foreach (var element in treeRow)
                {
                    AddRouteItem(element, routesRow);
                }
                Routes.Add(routesRow);
                {
                    var left = routesRow[0];
                    var center = routesRow[1];
                    var right = routesRow[2];
                    if (left.RightIn) left.RightData = center;
                    if (center.LeftIn) center.LeftData = left;
                    if (center.RightIn) center.RightData = right;
                    if (right.LeftIn) right.LeftData = center;
                    if (Routes.Count > 1)
                    {
                        var topRow = Routes[Routes.Count - 2];
                        var topLeft = topRow[0];
                        var topCenter = topRow[1];
                        var topRight = topRow[2];
                        if (left.TopIn) left.TopData = topLeft;
                        if (center.TopIn) center.TopData = topCenter;
                        if (right.TopIn) right.TopData = topRight;
                    }
                }
            }
        }

        private static void AddRouteItem(ThreeElementContext ctx, ICollection<RoutesTreeItem> routesRow)
        {
            // The element's connector parts must be current before their presence is copied into
            // the flags.
            ctx.RefreshRoutes();
            routesRow.Add(
                new RoutesTreeItem
                    {
                        LeftIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.LeftIn),
                        LeftOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.LeftOut),
                        RightIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.RightIn),
                        RightOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.RightOut),
                        TopIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.TopIn),
                        TopOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.TopOut),
                        BottomIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.BottomIn),
                        BottomOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.BottomOut),
                        Data = (ctx) as NordsTechTreeElementContext,
                    }
                );
        }

        protected void CreateRoutes()
        {
            foreach (var routesRow in Routes)
            {
                foreach (var routeItem in routesRow.Where(item => item.Data != null && item.Data.Type != null))
                {
                    CreateRoutesForItem(routeItem);
                }
            }
        }

        /// <summary>
        /// Seeds a search for each outgoing connector; the first step is the direction leaving the
        /// source.
        /// </summary>
        private static void CreateRoutesForItem(RoutesTreeItem routeItem)
        {
            if (routeItem.TopData != null && routeItem.TopOut)
            {
                var topRoute = new List<Direction> { Direction.Top };
                CreateRoute(routeItem, routeItem.TopData, topRoute);
            }
            if (routeItem.RightData != null && routeItem.RightOut)
            {
                var rightRoute = new List<Direction> { Direction.Right };
                CreateRoute(routeItem, routeItem.RightData, rightRoute);
            }
            if (routeItem.LeftData != null && routeItem.LeftOut)
            {
                var leftRoute = new List<Direction> { Direction.Left };
                CreateRoute(routeItem, routeItem.LeftData, leftRoute);
            }
        }

        /// <summary>
        /// Extends a route through empty connector cells (Data set but no Type) until it reaches a
        /// cell with a technology, then stores it on the source. Left and right steps never reverse
        /// within one route, which keeps the search from bouncing between two cells. The list is
        /// copied before branching when a later branch still needs the unmodified path; the last
        /// branch reuses it.
        /// </summary>
        private static void CreateRoute(RoutesTreeItem source, RoutesTreeItem nextRouteItem,
                                        List<Direction> route)
        {
            // Stops at grid edges, at cells with no element, and at routes that loop back to the
            // source.
            if (nextRouteItem == null || nextRouteItem.Data == null || nextRouteItem == source)
            {
                return;
            }
            if (nextRouteItem.Data.Type != null)
            {
                source.Routes.Add(route);
                return;
            }
            if (nextRouteItem.LeftData != null && !route.Contains(Direction.Right))
            {
                var newRoute = (nextRouteItem.TopData != null || nextRouteItem.RightData != null)
                                   ? route.Select(direction => direction).ToList() : route;
                newRoute.Add(Direction.Left);
                CreateRoute(source, nextRouteItem.LeftData, newRoute);
            }
            if (nextRouteItem.RightData != null && !route.Contains(Direction.Left))
            {
                var newRoute = (nextRouteItem.TopData != null || nextRouteItem.LeftData != null)
                                   ? route.Select(direction => direction).ToList() : route;
                newRoute.Add(Direction.Right);
                CreateRoute(source, nextRouteItem.RightData, newRoute);
            }
            if (nextRouteItem.TopData != null)
            {
                route.Add(Direction.Top);
                CreateRoute(source, nextRouteItem.TopData, route);
            }
        }

        protected class RoutesTreeItem
        {
            public bool LeftIn;
            public bool LeftOut;
            public bool RightIn;
            public bool RightOut;
            public bool TopIn;
            public bool TopOut;
            public bool BottomIn;
            public bool BottomOut;
            public bool Square;
            public RoutesTreeItem LeftData;
            public RoutesTreeItem TopData;
            public RoutesTreeItem RightData;
            public NordsTechTreeElementContext Data;
            public List<List<Direction>> Routes = new List<List<Direction>>();
        }
    }
}
