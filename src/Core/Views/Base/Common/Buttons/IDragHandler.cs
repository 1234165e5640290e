/*
 * Adds a Draged event carrying a Vector2 and a DragEnabled switch on top of click, press and
 * long-press handling. IPressHandlerWithLongPress already includes the other two contracts.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public interface IDragHandler : IClickHandler, IPressHandler, IPressHandlerWithLongPress
    {
        event Action<Vector2> Draged;

        bool DragEnabled { get; set; }
    }
}
