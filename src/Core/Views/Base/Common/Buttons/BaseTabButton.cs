/*
 * Base for tab button components; TabManager sets IsSelected when the selected tab changes, and
 * subclasses may override it to react.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public abstract class BaseTabButton : MonoBehaviour
    {
        #region Fields

        protected bool _isSelected;

        #endregion

        #region Public

        public virtual bool IsSelected
        {
            get;
            set;
        }

        #endregion
    }
}
