using System;
using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// The on-screen keyboard's height in screen pixels, as the platform reports it.
    /// </summary>
    public static class NativeKeyboardManager
    {
        /// <summary>
        /// 0 while the keyboard is hidden or its height is not known.
        /// </summary>
        public static float KeyboardSize
        {
            get { return TouchScreenKeyboard.visible ? TouchScreenKeyboard.area.height : 0; }
        }

        /// <summary>
        /// Asks for the height now and calls back with it.
        /// </summary>
        public static void TryGetKeyboardSize(Action<float> callback)
        {
            callback(KeyboardSize);
        }
    }
}
