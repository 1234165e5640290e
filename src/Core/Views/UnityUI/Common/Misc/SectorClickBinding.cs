/*
 * Click raises Clicked when it has subscribers and does nothing otherwise; ClickEnabled is a plain
 * stored flag that Click does not read.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public class SectorClickBinding : MonoBehaviour, IClick, IClickHandler
    {
        public event Action Clicked;

        #region Implementation of IClick

        public bool ClickEnabled
        {
            get;
            set;
        }

        public void Click()
        {
            if (Clicked != null)
            {
                Clicked();
            }
        }

        #endregion
    }
}
