/*
 * Two press contracts. IPressHandler adds to click handling a Pressed event carrying a bool.
 * IPressHandlerWithLongPress adds a LongPressed event, settable click and long-press sounds, and a
 * long-press switch.
 */
using System;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public interface IPressHandler : IClickHandler
    {
        event Action<bool> Pressed;
    }

    public interface IPressHandlerWithLongPress : IClickHandler, IPressHandler
    {
        event Action LongPressed;
        /// <summary>
        /// The click sound is a SoundAsset, while the long-press sound below is a plain Unity
        /// AudioClip.
        /// </summary>
        SoundAsset ClickSound { get; set; }
        AudioClip LongPressSound { get; set; }
        bool LongPressEnabled { get; set; }
    }
}
