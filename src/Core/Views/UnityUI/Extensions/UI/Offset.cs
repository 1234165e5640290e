/*
 * Offset provider that returns the inspector values OffsetX and OffsetY as a Vector2.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class Offset : MonoBehaviour, IOffset
    {
        public float OffsetX;
        public float OffsetY;

        #region Implementation of IOffset

        public Vector2 Get()
        {
            return new Vector2(OffsetX, OffsetY);
        }

        #endregion
    }
}
