/*
 * View model for one element of a grid of linked elements. RefreshRoutes turns the parts present
 * in DataElement into flags for the connecting pieces and copies its grid position. Subclasses
 * fill the name, level, time and colour through the protected helpers. RefreshRoutes does nothing
 * until DataElement has been assigned.
 */
using System;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ThreeElementContext : RefreshableContext
    {
        public readonly BoolProperty Left = new BoolProperty();
        public readonly BoolProperty Right = new BoolProperty();
        public readonly BoolProperty Top = new BoolProperty();
        public readonly BoolProperty Bottom = new BoolProperty();
        public readonly BoolProperty Square = new BoolProperty();
        public readonly BoolProperty ShortSimple = new BoolProperty();
        public readonly BoolProperty ShortExtended = new BoolProperty();
        public readonly BoolProperty Long = new BoolProperty();
        public readonly BoolProperty IsLongExtended = new BoolProperty();
        public readonly IntProperty TextColorIndex = new IntProperty();
        public readonly BoolProperty IsDataExists = new BoolProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty ShowTime = new BoolProperty();
        public readonly BoolProperty IsInProgress = new BoolProperty();
        public readonly IntProperty X = new IntProperty();
        public readonly IntProperty Y = new IntProperty();

        /// <summary>
        /// Source for RefreshRoutes; while it is null, the route flags and the position keep their
        /// previous values.
        /// </summary>
        public TreeElement DataElement;
        /// <summary>
        /// Not read in this class; kept for subclasses.
        /// </summary>
        protected int ElementLevel;

        public ThreeElementContext()
        {
        }

        public void RefreshRoutes()
        {
            if (DataElement == null) return;

            // Each flag is true when the element's parts include the matching Part value.
            Left.Set(DataElement.Elements.IsExists(Part.LeftIn));
            Right.Set(DataElement.Elements.IsExists(Part.RightIn));
            Top.Set(DataElement.Elements.IsExists(Part.TopIn));
            Bottom.Set(DataElement.Elements.IsExists(Part.BottomIn));
            Square.Set(DataElement.Elements.IsExists(Part.Square));
            ShortSimple.Set(DataElement.Elements.IsExists(Part.ShortSimple));
            ShortExtended.Set(DataElement.Elements.IsExists(Part.ShortExtended));
            Long.Set(DataElement.Elements.IsExists(Part.Long));
            IsLongExtended.Set(DataElement.Elements.IsExists(Part.IsLongExtended));

            X.Set(DataElement.X);
            Y.Set(DataElement.Y);
        }

        protected void SetTime(TimeSpan time)
        {
            // Sets only Time; ShowTime and IsInProgress are left for the caller to set.
            Time.Set(FormatHelper.GetDateTimeString(time,
                DateFormatModes.ThreeValues, true, false, false, true));
        }

        protected void SetTextColor(int currentLevel, int maxLevel)
        {
            // Colour index: 1 when the level equals maxLevel, 2 when the level is 0 and not the
            // max, and 0 otherwise. Level 3 of 5 gives 0, 0 of 5 gives 2, 5 of 5 gives 1, and 0 of
            // 0 gives 1 because the max check comes first.
            if (maxLevel == currentLevel)
            {
                TextColorIndex.Set(1);
            }
            else
            {
                TextColorIndex.Set(currentLevel == 0 ? 2 : 0);
            }
        }
    }
}
