/*
 * Binds an int to the sorting order of the Canvas on this game object; OnAwake throws when there
 * is none.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUICanvasSortingOrderBinding : MultiValueBinding<int>
    {
        private Canvas _canvas;

        protected override void OnAwake()
        {
            if (_canvas == null)
            {
                _canvas = gameObject.GetComponent<Canvas>();
            }
            if (_canvas == null)
            {
                throw new NullReferenceException("Canvas == null");
            }
        }

        protected override void SetNewValue(int value)
        {
            // overrideSorting is turned on so that a nested canvas uses this order instead of its
            // parent's.
            _canvas.overrideSorting = true;
            _canvas.sortingOrder = value;
        }
    }
}
