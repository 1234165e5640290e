using System.Collections;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    /// <summary>
    /// Plays a tween forward when the bound flag becomes true; an optional second flag decides
    /// whether it animates or jumps.
    /// </summary>
    [AddComponentMenu("Braredex/Binding/Start Tween Binding")]
    public class StartTweenBinding : Binding
    {
        public BindingPath PlayImmediately;
        public UITweener Tweener;

        private Property<bool> _property;
        private Property<bool> _playAnimation;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref PlayImmediately);
        }

        protected override void Bind()
        {
            var objectProperty = FindProperty(Path);
            if (objectProperty == null)
            {
                return;
            }
            if (PropertiesHelper.TryGetProperty(objectProperty, out _property) == false)
            {
                return;
            }
            objectProperty.OnChange += OnChange;

            // Without a PlayImmediately path, _playAnimation stays null.
            if (PlayImmediately == null || PlayImmediately.Empty)
            {
                return;
            }
            var playProperty = FindProperty(PlayImmediately);
            if (playProperty == null)
            {
                return;
            }            
            PropertiesHelper.TryGetProperty(playProperty, out _playAnimation);
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref _property);
            _playAnimation = null;
        }

        /// <summary>
        /// Only a change to true starts the tween; false leaves it where it is.
        /// </summary>
        protected override void OnChange()
        {
            if (!_property.Value)
            {
                return;
            }
            StartCoroutine(StartAnimation());
        }

        private IEnumerator StartAnimation()
        {
            yield return null; //оповещение OnChange происходит перед выполнением метода Update() компонент UITweener, что состовляет кадр задержки. Соответсвенно, анимация выполняет кадр с предыдущими значениями, из-за чего происходят проблемы
            if (!_playAnimation.Value)
            {
                // A zero duration makes the tween jump to its end state instead of animating.
                Tweener.duration = 0;
            }
            Tweener.PlayForward();
        }
    }
}
