/*
 * Draws one moving unit on the global map as a rotated dotted line between its start and target
 * cells, plus a unit sprite whose animation variant comes from the unit type or its strongest
 * troop. Bind subscribes to both the static and the dynamic state of the context and redraws
 * through OnChange, which needs both values present. OnDynamicStateChange turns map cells into
 * offset real positions, then derives the line length, angle and midpoint, recolors the line
 * widgets and picks the animation. ShowInfo, raised by the context, records which menu side was
 * chosen, scrolls to the matching end of the route and opens the unit menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Units
{
    /// <summary>
    /// Overall global map unit binding.
    /// </summary>
    public class GlobalMapUnitView : NGUIGlobalMapItemView<BaseGlobalMapUnitContext>
    {
        /// <summary>
        /// Image inside ukit.
        /// </summary>
        public UISprite Image;

        /// <summary>
        /// Texture as a dotted line.
        /// </summary>
        public List<UIWidget> LineTexture;

        /// <summary>
        /// Line alpha.
        /// </summary>
        public UIWidget Line;

        /// <summary>
        /// Reference to unit.
        /// </summary>
        public GameObject UnitSprite;

        /// <summary>
        /// Component which calls unit's animation on activation menu.
        /// </summary>
        public ProgressAnimator AnimationProgress;

        /// <summary>
        /// Slider.
        /// </summary>
        public UISlider Slider;
        
        /// <summary>
        /// Contains all entity colors.
        /// </summary>
        public ColorList ColorList;

        /// <summary>
        /// Left button.
        /// </summary>
        public UIWidget LeftButton;

        /// <summary>
        /// Right button.
        /// </summary>
        public UIWidget RightButton;

        /// <summary>
        /// Is opened left menu?
        /// </summary>
        protected bool IsLeftMenuOpened;

        /// <summary>
        /// Gets target position on map.
        /// </summary>
        public MapPosStruct TargetPosition
        {
            // Picks the route end for the open menu: a forward unit with the right menu
            // (IsLeftMenuOpened false) gives true != false, so ToMapPos; the left menu on a
            // forward unit gives FromMapPos, and a returning unit swaps both cases.
            get { return Context.CurrentDynamicState.Value.IsForwardDirection != IsLeftMenuOpened ?
                    Context.CurrentStaticState.Value.ToMapPos : Context.CurrentStaticState.Value.FromMapPos; }
        }

        /// <summary>
        /// Getter for image size.
        /// </summary>
        public override SpriteRenderer ImageRenderer { get { return null; } }
    
        /// <summary>
        /// Reports a zero size, matching the null ImageRenderer above.
        /// </summary>
        public override Vector2 ImageSize { get { return Vector2.zero; } }

        /// <summary>
        /// Returns true if opportunity to disable smooth transition exist.
        /// </summary>
        protected override bool CanDisableSmooth { get { return false; } }

        /// <summary>
        /// Bind to context.
        /// </summary>
        protected override void Bind()
        {
            // Without a context nothing is subscribed, and Unbind's own null check keeps the two
            // sides balanced.
            if (Context == null)
            {
                Debug.LogWarning("GlobalMapUnitBinding.Bind - context is null");
                return;
            }

            // Both state properties feed the same handler, so a change to either one redraws the
            // whole unit.
            Context.CurrentStaticState.OnChange += OnChange;
            Context.CurrentDynamicState.OnChange += OnChange;
            // The context raises ShowInfo when a side of the line is chosen.
            Context.ShowInfo += ShowInfo;
            // Applies the current state at once instead of waiting for the first change event.
            OnChange();
        }

        /// <summary>
        /// Unbind from context.
        /// </summary>
        protected override void Unbind()
        {
            if (Context == null)
                return;
            // Removes exactly the handlers added in Bind; any left attached would keep calling
            // into this view from the old context.
            Context.CurrentStaticState.OnChange -= OnChange;
            Context.CurrentDynamicState.OnChange -= OnChange;
            Context.ShowInfo -= ShowInfo;
        }

        /// <summary>
        /// Invokes when unit state is changed.
        /// </summary>
        protected void OnChange()
        {
            // OnDynamicStateChange and the helpers it calls dereference both values without
            // checks, so the redraw is skipped until both are set.
            if (Context == null || Context.CurrentStaticState.Value == null || Context.CurrentDynamicState.Value == null)
                return;
            
            OnDynamicStateChange();
        }

        /// <summary>
        /// Order matters here: the end offsets depend on the target type, the line length and angle
        /// depend on the offset ends, and the animation uses the final angle.
        /// </summary>
        protected virtual void OnDynamicStateChange()
        {
            var forwardDirection = Context.CurrentDynamicState.Value.IsForwardDirection;
            // Recolors every dotted-line widget; a null or empty list is skipped, and GetLineColor
            // keeps a widget's current color when the unit type has no entry.
            if (LineTexture != null && LineTexture.Count > 0) foreach (var item in LineTexture) item.color = GetLineColor(item.color, forwardDirection);

            var state = Context.CurrentStaticState.Value;
            var fromPos = state.FromMapPos;
            var toPos = state.ToMapPos;
            // Each end is shifted from its cell by an offset chosen from the target type before
            // conversion to real positions.
            var fromOffset = GetFromOffset(fromPos);
            var toOffset = GetToOffset(toPos);
            var start = GetModifiedPosition(fromPos, fromOffset);
            var end = GetModifiedPosition(toPos, toOffset);
            // Casting to int truncates, so a distance of 141.42 gives a width of 141.
            var lineWidth = (int)GetLineWidth(start, end);
            var lineAngle = (float)GetLineAngle(start, end);
          
            // The container sits at the midpoint of the line; for a returning unit
            // GetMiddlePosition also shifts it by the line height.
            Main.localPosition = GetMiddlePosition(start, end, forwardDirection, lineAngle);
            // Returning units get an extra 180 degrees so the line is turned end for end; a 45
            // degree angle becomes 225.
            Line.transform.localEulerAngles = new Vector3(0, 0, lineAngle + (!Context.CurrentDynamicState.Value.IsForwardDirection ? 180 : 0));

            Line.width = lineWidth;
            // Called after the width change so the anchors are recalculated against the new size.
            Line.ResetAndUpdateAnchors();
            // The sprite receives the negated angle because it turns about the Y axis, while the
            // line turns about Z.
            SelectAnimation(-lineAngle, forwardDirection);
        }
        
        /// <summary>
        /// Select animation by unit type on current UnitView.
        /// </summary>
        protected virtual void SelectAnimation(float angle, bool forwardDirection)
        {
            // A UnitSprite without a Demultiplexer gets no variant, rotation or animation setup.
            var polymorph = UnitSprite.GetComponent<Demultiplexer>();
            if (!polymorph)
                return;

            // Index per case: Intelligence 0, Caravan 5, a forward Harvester 6; a returning
            // Harvester and every other type fall back to the troop-based choice in SetAnimation.
            switch (Context.CurrentStaticState.Value.UnitType)
            {
                case BaseGlobalMapUnitContext.UnitType.Intelligence:
                    polymorph.Index = 0;
                    break;
                case BaseGlobalMapUnitContext.UnitType.Caravan:
                    polymorph.Index = 5;
                    break;
                case BaseGlobalMapUnitContext.UnitType.Harvester:
                    if (forwardDirection)
                        polymorph.Index = 6;
                    else
                        SetAnimation(polymorph);
                    break;
                default:
                    SetAnimation(polymorph);
                    break;
            }

            // If the chosen Index selects nothing, rotation and animation are left as they were.
            if (!polymorph.Selected)
                return;
            // Same 180 degree flip as the line, but about Y; a line angle of 30, passed in as -30,
            // becomes 150 for a returning unit.
            polymorph.Selected.transform.localEulerAngles = new Vector3(0, angle + (!Context.CurrentDynamicState.Value.IsForwardDirection ? 180 : 0), 0);

            // Without an AnimationProgress the animation is neither played nor handed over.
            if (!AnimationProgress) return;
            var anim = polymorph.Selected.GetComponentInChildren<Animation>();
            // anim is null when the selected object has no Animation in its children, and this
            // check guards the Play call.
            if (anim && anim.GetComponent<Animation>())
                anim.Play();
            var isDefensiveRaidLocation = Context.CurrentStaticState.Value.IsDefensiveRaidLocation;
            var isRobberyType = Context.CurrentStaticState.Value.UnitType == BaseGlobalMapUnitContext.UnitType.Robbery;
            // Only a forward robbery unit or a unit at a defensive raid location hands its
            // animation to AnimationProgress; every other case assigns null, which clears any
            // object set by an earlier state.
            AnimationProgress.AnimatedObject = forwardDirection &&
                                               (isRobberyType || isDefensiveRaidLocation) ? anim : null;
        }

        /// <summary>
        /// Selects which animation to use.
        /// </summary>
        private void SetAnimation(Demultiplexer dem)
        {
            var state = Context.CurrentStaticState.Value;
            // With no troop data the variant is fixed at index 2.
            if (Context.CurrentStaticState.Value.Troops == null)
            {
                dem.Index = 2;
                return;
            }

            var countByType = Context.CurrentStaticState.Value.Troops.CountByType;
            KeyValuePair<int, long>? maxPowerTroops = null;
            // Folds the counts pairwise into the strongest entry for the current order;
            // SelectMaxPowerTroop returns its second argument on a tie, so the earlier entry
            // survives, while for orders it does not rank it returns its first argument, so the
            // latest entry wins.
            foreach (var item in countByType)
            {
                if (maxPowerTroops == null)
                    maxPowerTroops = item;
                else
                    maxPowerTroops = SelectMaxPowerTroop(item, maxPowerTroops.Value, state.TroopsOrderId);
            }
            // An empty CountByType leaves Index unchanged.
            if (maxPowerTroops == null)
                return;

            // The first group whose Ids contain the strongest troop id supplies the index; if no
            // group matches, Index keeps its previous value.
            foreach (var pair in UnitAnimationsGroups.Groups)
            {
                if (pair.Value.Ids.Any(i => i == maxPowerTroops.Value.Key))
                {
                    dem.Index = pair.Key;
                    return;
                }
            }
        }

        /// <summary>
        /// Selects max power troop by comparing.
        /// </summary>
        /// <param name="first">Troops type count item.</param>
        /// <param name="second">Troops type count item.</param>
        /// <param name="order">Troop order value.</param>
        /// <param name="oneSoldier">Compares between one soldier, not with one and the same amount.</param>
        protected KeyValuePair<int, long> SelectMaxPowerTroop(KeyValuePair<int, long> first, KeyValuePair<int, long> second, TroopsOrderId order, bool oneSoldier = false)
        {
            // Both troop types are ranked by their level 1 stats.
            var firstType = StaticData.GetObjectType(first.Key);
            var secondType = StaticData.GetObjectType(second.Key);
            var firstLevelInfo = firstType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            var secondLevelInfo = secondType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            // With oneSoldier the counts become 1, so only per-unit stats are compared.
            var firstValue = oneSoldier ? 1 : first.Value;
            var secondValue = oneSoldier ? 1 : second.Value;
            switch (order)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    // Attacking orders rank by total attack: attack 10 with 5 units (50) beats
                    // attack 20 with 2 units (40), but with oneSoldier 10 loses to 20; a tie
                    // returns second.
                    return firstLevelInfo.BattleParameters.Attack * firstValue > secondLevelInfo.BattleParameters.Attack * secondValue ? first : second;
                case TroopsOrderId.Reinforcement:
                case TroopsOrderId.Return:
                    // Supporting orders rank by mean defense times count, with the same tie rule.
                    return GetAverage(firstLevelInfo) * firstValue > GetAverage(secondLevelInfo) * secondValue ? first : second;
                default:
                    // Any other order makes no comparison and keeps first.
                    return first;
            }
        }

        /// <summary>
        /// Gets average troops defence value.
        /// </summary>
        /// <param name="info">Troops level info.</param>
        protected double GetAverage(TroopsLevelInfo info)
        {
            // Sums each defense entry and divides by the count, so defenses 4, 6 and 8 give 6.0;
            // an empty list gives 0/0, which is NaN, and since every comparison with NaN is false,
            // SelectMaxPowerTroop then returns its second argument.
            double result = 0;
            foreach (var item in info.BattleParameters.Defense)
                result += item.Defense;
            return result / info.BattleParameters.Defense.Count;
        }

        /// <summary>
        /// Gets position with given offset corrections.
        /// </summary>
        /// <param name="pos">Position.</param>
        /// <param name="offset">Offset.</param>
        protected MapPosStruct GetModifiedPosition(MapPosStruct pos, Vector2 offset)
        {
            // Half a cell is added to the offset so the conversion aims at the cell center plus
            // the offset; with a cell size of 100 the value passed is (50, 50) plus offset.
            var cellSize = GlobalMapUtils.CellSize;
            Vector2 halfCellSize = new Vector2(cellSize * 0.5f, cellSize * 0.5f);
            // The Y offset is mirrored when the map's Y axis is inverted.
            if (GlobalMapUtils.Instance.InvertMapAxisY)
                offset.y = -offset.y;
            var newPos = GlobalMapUtils.Instance.ConvertToRealPositionVirtual(pos, cellSize, halfCellSize + offset);
            // The real position is truncated to integers, dropping any fraction.
            return new MapPosStruct((int)newPos.x, (int)newPos.y);
        }

        /// <summary>
        /// Gets line width.
        /// </summary>
        protected double GetLineWidth(MapPosStruct first, MapPosStruct second)
        {
            return first.GetDistance(second);
        }

        /// <summary>
        /// Gets line angle.
        /// </summary>
        protected double GetLineAngle(MapPosStruct first, MapPosStruct second)
        {
            var dir = new MapPosStructFloat(second.X - first.X, second.Y - first.Y);
            // Atan2 returns radians between -π and π, which are then converted to degrees: from
            // (0,0) to (0,100) gives 90, and to (-100,0) gives 180.
            var angle = Math.Atan2(dir.Y, dir.X);
            return angle * 180.0 / Math.PI;
        }

        /// <summary>
        /// Gets index color by current unit type.
        /// </summary>
        protected int GetColorIndex(bool forwardDirection)
        {
            // Returning units always use color 3, whatever their type.
            if (!forwardDirection)
                return 3;

            // Forward mapping: Robbery and Harvester share 0, Reinforcement 1, Intelligence 2,
            // Return 3, Caravan 4; any other type gives -1.
            switch (Context.CurrentStaticState.Value.UnitType)
            {
                case BaseGlobalMapUnitContext.UnitType.Robbery:
                    return 0;
                case BaseGlobalMapUnitContext.UnitType.Intelligence:
                    return 2;
                case BaseGlobalMapUnitContext.UnitType.Reinforcement:
                    return 1;
                case BaseGlobalMapUnitContext.UnitType.Caravan:
                    return 4;
                case BaseGlobalMapUnitContext.UnitType.Return:
                    return 3;
                case BaseGlobalMapUnitContext.UnitType.Harvester:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Gets line color.
        /// </summary>
        protected Color GetLineColor(Color currentColor, bool forwardDirection)
        {
            var index = GetColorIndex(forwardDirection);
            // -1 means no mapping, so the widget keeps the color passed in.
            if (index != -1)
                 return ColorList.Colors[index];
            return currentColor;
        }

        /// <summary>
        /// Gets offset for start position on map.
        /// </summary>
        protected Vector2 GetFromOffset(MapPosStruct pos)
        {
            var state = Context.CurrentStaticState.Value;
            // All supported target types start from a sector offset; any other target type throws
            // ArgumentOutOfRangeException, which propagates out of the redraw.
            switch (state.TargetType)
            {
                case BaseGlobalMapUnitContext.MapTargetType.Location:
                case BaseGlobalMapUnitContext.MapTargetType.RaidLocation:
                case BaseGlobalMapUnitContext.MapTargetType.Tower:
                case BaseGlobalMapUnitContext.MapTargetType.OtherUser:
                case BaseGlobalMapUnitContext.MapTargetType.You:
                case BaseGlobalMapUnitContext.MapTargetType.AllianceCity:
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets offset for end position on map.
        /// </summary>
        protected virtual Vector2 GetToOffset(MapPosStruct pos)
        {
            var state = Context.CurrentStaticState.Value;
            var dynamicState = Context.CurrentDynamicState.Value;
            // Tower and location ends depend on the dynamic state's level, raid locations on
            // destruction, type and mission flags, and the remaining types on the sector alone; an
            // unlisted type throws.
            switch (state.TargetType)
            {
                case BaseGlobalMapUnitContext.MapTargetType.Tower:
                    return GlobalMapUtils.GetTowerOffset(pos, dynamicState.Level);
                case BaseGlobalMapUnitContext.MapTargetType.Location:
                    return GlobalMapUtils.GetLocationOffset(pos, state.MineKindId, dynamicState.Level, dynamicState.IsDynamicMine);
                case BaseGlobalMapUnitContext.MapTargetType.RaidLocation:
                    return GlobalMapUtils.GetRaidLocationOffset(pos,  dynamicState.IsDestroyedRaidLocation, (int)state.RaidLocationTypeId, state.IsStoryMission, state.IsAttacking);
                case BaseGlobalMapUnitContext.MapTargetType.OtherUser:
                case BaseGlobalMapUnitContext.MapTargetType.You:
                case BaseGlobalMapUnitContext.MapTargetType.AllianceCity:
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets middle position between two positions for scrolling line.
        /// </summary>
        /// <param name="pos1">First position.</param>
        /// <param name="pos2">Second position.</param>
        /// <param name="forwardDirection">Forward direction movement.</param>
        /// <param name="angle">Angle by line.</param>
        public Vector3 GetMiddlePosition(MapPosStruct pos1, MapPosStruct pos2, bool forwardDirection, float angle)
        {
            // mid is the average of the two ends and is used as is for a forward unit; for a
            // returning unit with a line height of 10, angle 90 gives (mid.X - 10, mid.Y) and
            // angle 0 gives (mid.X, mid.Y - 10), with Z left at 0.
            var mid = (pos1 + pos2) / 2f;
            // The angle passed in is in degrees; Math.Sin and Math.Cos take it in radians.
            return new Vector3(mid.X - (!forwardDirection ? (float)(Line.height * Math.Sin(angle * Math.PI / 180.0)) : 0), 
                                mid.Y - (!forwardDirection ? (float)(Line.height * Math.Cos(angle * Math.PI / 180.0)) : 0));
        }

        /// <summary>
        /// Shows left or right buttons on line click.
        /// </summary>
        /// <param name="left">Shows left button if true and right if false.</param>
        public void ShowInfo(bool left)
        {
            // Must be set before TargetPosition is read, because that property picks the route end
            // from this flag.
            IsLeftMenuOpened = left;
            // Scrolls the map to the chosen end of the route with no extra offset and no callback.
            Controller.MoveScrollViewToPos(TargetPosition, Vector3.zero, null);
            CallbackToggle();
        }

        /// <summary>
        /// Opens the unit menu.
        /// </summary>
        protected void CallbackToggle()
        {
            // Opening the menu is left to the context.
            Context.OpenMenu();
        }
    }
}
