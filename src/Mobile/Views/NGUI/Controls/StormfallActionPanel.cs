using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;

namespace Assets.Mobile.Views.NGUI.Controls
{
    /// <summary>
    /// Tabbed action panel that opens and closes with the NGUI tweens on this object. A click on a
    /// closed panel opens it on that tab, a click on the selected tab closes it, and a click on
    /// another tab switches to it.
    /// </summary>
    public class StormfallActionPanel : ActionPanelBase<ActionPanelContext>
    {
        private UITweener[] _tweens;

        protected override void InitButtons()
        {
            for (var i = 0; i < Buttons.Count; i++)
            {
                var handler = Buttons[i] != null ? Buttons[i].GetComponent<PressHandler>() : null;
                if (handler == null)
                {
                    continue;
                }

                var index = i;
                handler.Clicked += () => OnButtonClick(index);
            }
        }

        private void OnButtonClick(int index)
        {
            if (!IsOpened)
            {
                HideGlobalMapCalc();
                LastSelectedIntex = index;
                IsOpened = true;
            }
            else if (SelectedIndex == index)
            {
                IsOpened = false;
            }
            else
            {
                SelectTabWithIndex(index);
            }
        }

        protected override void InitTweens()
        {
            if (_tweens == null)
            {
                _tweens = GetComponents<UITweener>();
            }
        }

        protected override void RunTweeners(bool isOpen, bool isImmediate)
        {
            InitTweens();
            if (_tweens.Length == 0 || isImmediate)
            {
                foreach (var tween in _tweens)
                {
                    tween.Sample(isOpen ? 1f : 0f, true);
                    tween.enabled = false;
                }
                if (isOpen)
                {
                    SelectTabWithIndex(LastSelectedIntex);
                }
                return;
            }

            // The first tween reports the end of the move for all of them.
            _tweens[0].SetOnFinished(() => OnStateReached(isOpen));
            foreach (var tween in _tweens)
            {
                tween.Play(isOpen);
            }
        }

        private void OnStateReached(bool isOpen)
        {
            if (isOpen && IsOpened)
            {
                SelectTabWithIndex(LastSelectedIntex);
            }
            InvokeOnStateChanged(isOpen);
        }
    }
}
