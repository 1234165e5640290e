/*
 * Tab button that marks its state by switching two GameObjects on and off instead of swapping
 * sprites. Awake marks the button initialised only if ActiveStateImage is assigned; until then
 * SetState does nothing. The IsSelected setter stores the flag and applies it. OnEnable applies
 * the stored flag again, so a value set before Awake takes effect once the object is enabled.
 */
namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    using Assets.Core.Views.Base.Common.Buttons;
    using UnityEngine;

    public class UUITabSpriteButton : BaseTabButton
    {
        public GameObject ActiveStateImage;
        public GameObject NormalStateImage;
        
        private bool _inited;

        /// <summary>
        /// Only ActiveStateImage is required; NormalStateImage is optional and is checked for null
        /// in SetState.
        /// </summary>
        protected void Awake()
        {
            if (ActiveStateImage == null)
            {
                Debug.Log("TabButton. Some components are missing");
                return;
            }

            _inited = true;
        }

        protected virtual void OnEnable()
        {
            if (_inited)
            {
                // Awake runs before OnEnable, so on first enable this applies any selection
                // assigned earlier while the button was not yet initialised.
                SetState(IsSelected);
            }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SetState(value);
            }
        }

        /// <summary>
        /// Shows the active object when state is true and the normal object when it is false; the
        /// two are always set to opposite values.
        /// </summary>
        protected virtual void SetState(bool state)
        {
            if (!_inited)
            {
                return;
            }

            if (NormalStateImage != null)
            {
                NormalStateImage.SetActive(!state);
            }

            ActiveStateImage.SetActive(state);
        }
    }
}
