/*
 * Watches a CursorType property found at the binding's Path. Bind subscribes to its changes and
 * Unbind removes that subscription. Each change passes the current value to ChangeCursor, so Bind
 * must run before OnChange has anything to read.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    [Serializable]
    public class CustomCursorBinding : Binding
    {
        public List<CursorMapping> Items = new List<CursorMapping>();

        [Serializable]
        public class CursorMapping
        {
            public Texture2D Texture;

            public CursorType CursorType;
        }

        private Property<CursorType> _type;

        protected override void Bind()
        {
            // A null result leaves nothing subscribed, and OnChange then returns early.
            _type = FindProperty<CursorType>(Path);
            if (_type != null)
                _type.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            if (_type != null)
                _type.OnChange -= OnChange;
        }

        protected override void OnChange()
        {
            if (_type == null)
                return;
            ChangeCursor(_type.Value);
        }

        private void ChangeCursor(CursorType type)
        {
        }
    }
}
