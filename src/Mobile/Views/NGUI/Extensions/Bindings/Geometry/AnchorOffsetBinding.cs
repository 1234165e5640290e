/*
 * Numeric binding that writes each new value, as an int, into the absolute offset of the
 * UIWidget's right or left anchor, as chosen by TargetType.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Geometry
{
    /// <summary>
    /// Твиним смещением якоря
    /// </summary>
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Anchor Offset Binding")]
    public class AnchorOffsetBinding : NumericBinding
    {
        /// <summary>
        /// Тип ограничивающей рамки
        /// </summary>
        public enum Target
        {
            RightAnchor, LeftAnchor
        }
    
        public Target TargetType;
 
        protected override void ApplyNewValue(double newValue)
        {
            // The cast truncates toward zero, so 12.9 becomes 12 and -3.7 becomes -3.
            var newValueInt = (int) newValue;
            // The widget is fetched from the same GameObject on every update rather than cached.
            var currentAnchor = transform.GetComponent<UIWidget>();
            switch (TargetType)
            {
                case Target.RightAnchor:
                    currentAnchor.rightAnchor.absolute = newValueInt;
                    break;
                case Target.LeftAnchor:
                    currentAnchor.leftAnchor.absolute = newValueInt;
                    break;
                default:
                    break;
            }
        }
    }
}
