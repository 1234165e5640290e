/*
 * Supplies a Vector2 offset through Get.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public interface IOffset
    {
        Vector2 Get();
    }
}
