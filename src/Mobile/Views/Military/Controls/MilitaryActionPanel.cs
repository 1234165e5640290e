/*
 * Tabbed action panel whose content opens and closes through size tweens on its own GameObject,
 * with sounds for open, close and tab clicks. Clicking a tab while the panel is closed opens it
 * and remembers that tab. Clicking the selected tab closes the panel, and clicking any other tab
 * switches to it. RunTweeners attaches a state-changed callback and OnBeforeStateChanged to the
 * first live tween. The remembered tab is selected once the opening tween finishes. Without
 * tweens, the tab is selected or cleared directly.
 */
using System;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common.Buttons;
using Assets.Mobile.ViewModel.Military.Controls.ActionPanel;
using Assets.Mobile.Views.Base.Controls;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls
{
    public class MilitaryActionPanel : ActionPanelBase<MilitaryActionPanelContext>
    {
        /// <summary>
        /// Gathered once from this object's own components and reused on later enables.
        /// </summary>
        private UUITweenSizeDelta[] _contentTweens;

        public UUIPlaySound OpenSound;
        public UUIPlaySound CloseSound;
        public UUIPlaySound TabClickSound;

        /// <summary>
        /// Called as an open or close tween starts, with the target state;
        /// MilitaryGlobalMapNavigationView listens to drive its bottom area.
        /// </summary>
        public Action<bool> OnBeforeStateChanged;

        protected override void OnEnabled()
        {
            InitTweens();
        }

        protected override void InitButtons()
        {
            for (int i = 0; i < Buttons.Count; i++)
            {
                var button = Buttons[i];
                var iconButton = button.AddComponent<UUITabButtonBehavior>();
                // Copies the loop variable so each click callback keeps its own tab index.
                var index = i;
                iconButton.SetClickCallback(() =>
                {
                    if (!IsOpened)
                    {
                        HideGlobalMapCalc();
                        // The tab is only remembered here. Selection happens after the opening
                        // tween finishes, in OnContentOpened.
                        LastSelectedIntex = index;
                        IsOpened = true;
                    }
                    else if (SelectedIndex == index)
                    {
                        IsOpened = false;
                    }
                    else
                    {
                        if (TabClickSound != null)
                            TabClickSound.Play();
                        SelectTabWithIndex(index);
                    }
                });
            }
        }

        protected override void InitTweens()
        {
            if (_contentTweens == null)
                _contentTweens = GetComponents<UUITweenSizeDelta>();
            if (_contentTweens != null && _contentTweens.Length > 0)
            {
                // Only the first tween reports the finished opening, so OnContentOpened runs once
                // per run rather than once per tween.
                _contentTweens[0].AddOnFinished(OnContentOpened, false);
            }
        }

        protected override void RunTweeners(bool isOpen, bool isImmediate)
        {
            if (_contentTweens != null && _contentTweens.Length > 0)
            {
                var added = false;
                var onBeforeStateAdded = false;
                foreach (var tween in _contentTweens)
                {
                    // Components that Unity has destroyed compare false and are skipped.
                    if (!tween)
                        continue;
                    // Both callbacks go only on the first live tween, so listeners hear one start
                    // and one finish per open or close, however many tweens run.
                    if (!added)
                    {
                        tween.AddOnFinished(() => InvokeOnStateChanged(isOpen), false);
                        added = true;
                    }

                    if (OnBeforeStateChanged != null && !onBeforeStateAdded)
                    {
                        tween.AddOnStart(() => OnBeforeStateChanged(isOpen), false);
                        onBeforeStateAdded = true;
                    }

                    if (isImmediate)
                    {
                        // The immediate path plays no open or close sound.
                        tween.TweenImmediately(0);
                        
                    }
                    else
                    {
                        if (isOpen)
                            tween.Play();
                        else
                            tween.PlayReverse();

                        if (isOpen && OpenSound != null)
                            OpenSound.Play();
                        else if (!isOpen && CloseSound != null)
                            CloseSound.Play();

                    }

                    
                }
            }
            else
            {
                // With no tweens, opening selects LastSelectedIntex at once, and closing passes -1
                // to clear the selection.
                SelectTabWithIndex(isOpen ? LastSelectedIntex : -1);
            }

            
        }

        /// <summary>
        /// The finish callback also fires after closing, but IsOpened is then false, so no tab gets
        /// reselected.
        /// </summary>
        private void OnContentOpened()
        {
            if (IsOpened)
            {
                SelectTabWithIndex(LastSelectedIntex);
            }
        }
    }
}
