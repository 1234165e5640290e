/*
 * Grows or shrinks a bottom area in step with the action panel. The panel's OnBeforeStateChanged
 * plays BottomTweener forward when it opens and in reverse when it closes.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.MainScene
{
    public class MilitaryGlobalMapNavigationView : GlobalMapNavigationView
    {
        public MilitaryActionPanel ActionPanel;
        public UUITweenSizeDelta BottomTweener;

        protected override void OnAwake()
        {
            base.OnAwake();
            ActionPanel.OnBeforeStateChanged += OnBeforeStateChanged;
        }

        private void OnBeforeStateChanged(bool isOpen)
        {
            if (isOpen)
                BottomTweener.Play();
            else
                BottomTweener.PlayReverse();
        }

        protected void OnEnable()
        {
            // Each enable resets the area to zero size, so it starts collapsed whatever state the
            // tween last left.
            BottomTweener.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        }
    }
}
