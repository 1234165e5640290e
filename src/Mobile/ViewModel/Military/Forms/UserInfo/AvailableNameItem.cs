/*
 * List entry for a suggested name, holding the name and the action to run when the entry is
 * clicked.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class AvailableNameItem : SimpleContext, ISettableContext<AvailableNameItem.Params>
    {
        /// <summary>
        /// Stays null until Set is called, so a click before then does nothing.
        /// </summary>
        private Action<string> _callback;

        public readonly StringProperty Name = new StringProperty();

        public void Set(Params value)
        {
            _callback = value.Callback;
            Name.Set(value.Name);
        }

        public void OnClick()
        {
            // Passes the shown name back to whoever built the entry.
            _callback?.Invoke(Name);
        }

        public class Params
        {
            public string Name;
            public Action<string> Callback;
        }
    }
}
