/*
 * Boolean binding that attaches one anchor of a UIWidget to TargetObject and sets that anchor's
 * absolute offset from the bound value. OnAwake fills Widget from the same GameObject when it is
 * unset. Updates are ignored until both Widget and TargetObject are present, and
 * Widget.UpdateAnchors applies each change at once.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Geometry
{
    /// <summary>
    /// Переключает Бинд между двумя смещениями для якоря
    /// </summary>
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Widget Bottom Anchor Binding")]
    public class WidgetAnchorBinding : BooleanBinding
    {
        /// <summary>
        /// Тип ограничивающей рамки
        /// </summary>
        public enum AnchorType
        {
            TopAnchor, BottomAnchor, LeftAnchor, RightAnchor
        }

        /// <summary>
        /// Тип ограничивающей рамки
        /// </summary>
        public enum Side
        {
            Top = 1, Bottom = 2, Center = 3
        }

        public int Offset1;
        public int Offset2;

        public Side AnchorSide = Side.Bottom;

        /// <summary>
        /// Класс указывающий к чему привязываться, (его Rect Transform).
        /// </summary>
        public GameObject TargetObject;
        /// <summary>
        /// Класс анчора
        /// </summary>
        public UIWidget Widget;

        /// <summary>
        /// base.OnAwake runs first, and Widget is filled only when the inspector left it empty.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            if (Widget == null)
            {
                Widget = gameObject.GetComponent<UIWidget>();
            }
        }

        /// <summary>
        /// Selects which of the widget's four anchors SetAnchor changes. The other anchors keep
        /// their settings.
        /// </summary>
        public AnchorType Anchor;


        protected override void ApplyNewValue(bool newValue)
        {
            if (Widget == null || TargetObject == null)
            {
                return;
            }

            SetAnchor(newValue);
        }

        private void SetSide(UIRect.AnchorPoint anchorPoint)
        {
            switch (AnchorSide)
            {
                case Side.Bottom:
                    anchorPoint.SetToNearest(0, 0, 1);
                    break;
                case Side.Center:
                    anchorPoint.SetToNearest(0, 1, 0);
                    break;
                case Side.Top:
                    anchorPoint.SetToNearest(1, 0, 0);
                    break;
            }
        }

        private void SetAnchor(bool newValue)
        {
            // Starting from bottomAnchor means an Anchor value outside the four cases still edits
            // the bottom side.
            var anchorPoint = Widget.bottomAnchor;
            switch (Anchor)
            {
                    case AnchorType.TopAnchor:
                    anchorPoint = Widget.topAnchor;
                    break;
                    case AnchorType.BottomAnchor:
                    anchorPoint = Widget.bottomAnchor;
                    break;
                    case AnchorType.LeftAnchor:
                    anchorPoint = Widget.leftAnchor;
                    break;
                    case AnchorType.RightAnchor:
                    anchorPoint = Widget.rightAnchor;
                    break;
            }

            anchorPoint.target = TargetObject.transform;
            // True selects Offset1 and false selects Offset2. Example: with Offset1 = 10 and
            // Offset2 = -20, true gives an absolute offset of 10 and false gives -20.
            anchorPoint.absolute = (!newValue ? Offset2 : Offset1);

            Widget.UpdateAnchors();
        }

        /// <summary>
        /// GetComponentsInChildren includes the widget's own object, so this refreshes the anchors
        /// of the widget itself and of every UIWidget below it.
        /// </summary>
        private void UpdateWidgetAnchors(UIWidget currWidget)
        {
            var widgets = currWidget.GetComponentsInChildren<UIWidget>();
            if (widgets == null)
            {
                return;
            }
            foreach (var child in widgets)
            {
                child.UpdateAnchors();
            }
        }
    }
}
