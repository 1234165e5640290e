/*
 * Helper for form views. It sets a GameObject's position and size from Vector2 values and attaches
 * an IGentlyDisabler to a GameObject, returning it.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public interface IFormViewHelper
    {
        void SetSides(GameObject gameObject, Vector2 position, Vector2 size);
        IGentlyDisabler AddGentlyDisabler(GameObject gameObject);
    }
}
