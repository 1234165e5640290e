/*
 * Returns the x and y of the Offset rect, its lower-left corner relative to its pivot, as the
 * offset.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class RectTransformOffset : MonoBehaviour, IOffset
    {
        public RectTransform Offset;

        #region Implementation of IOffset

        public Vector2 Get()
        {
            return new Vector2(Offset.rect.x, Offset.rect.y);
        }

        #endregion
    }
}
