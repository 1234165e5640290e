/*
 * Raises a Clicked event and exposes a read-write flag that switches clicks on and off.
 */
using System;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public interface IClickHandler
    {
        event Action Clicked;
        bool ClickEnabled { get; set; }
    }
}
