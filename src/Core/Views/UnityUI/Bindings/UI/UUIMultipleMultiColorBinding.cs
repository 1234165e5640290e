/*
 * Applies the color picked by the base multi-value binding to every listed non-null graphic; with
 * KeepAlpha, each graphic keeps its own alpha and only the RGB channels change.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    class UUIMultipleMultiColorBinding : MultiValueBinding<Color>
    {
        public List<Graphic> GraphicsReceivers;
        public bool KeepAlpha;

        protected override void SetNewValue(Color color)
        {
            if(GraphicsReceivers == null || GraphicsReceivers.Count == 0)
                return;

            foreach (var graphic in GraphicsReceivers.Where(graphic => graphic != null))
            {
                if(KeepAlpha)
                {
                    // Color is a struct, so setting newColor.a leaves the incoming color unchanged
                    // for the next graphic in the list.
                    var newColor = color;
                    newColor.a = graphic.color.a;
                    graphic.color = newColor;
                }
                else
                {
                    graphic.color = color;
                }
            }
        }
    }
}
