/*
 * Joins click and press handling with a LongPressed event and adds a click sound asset, a
 * long-press audio clip and a switch that turns long presses on or off.
 */
using System;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
    public interface IPressHandlerWithLongPress : IClickHandler, IPressHandler
    {
        event Action LongPressed;

        SoundAsset ClickSound { get; set; }
        AudioClip LongPressSound { get; set; }

        bool LongPressEnabled { get; set; }
    }
}
