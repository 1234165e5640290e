/*
 * Shows the bluelight reward popup on the main scene once a bluelight state with obtained bonuses
 * exists and the auto-first-opening conditions allow it. Refresh picks the first state whose
 * ObtainedBonusIds is non-empty, keeps a UserRef to it and turns on normalized refreshes. Those
 * refreshes drop the ref and turn themselves off once the state has ended or is Closed.
 * _readyToShowNext gates the popup: it is cleared when the popup opens. It is set again when the
 * popup closes with a false result, or, after a true result, once the forms chain has closed.
 * Initialize seeds the gate from the auto-first-opening flag.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class MainSceneBluelightContext : RefreshableContext
    {
        /// <summary>
        /// True only while a popup may be opened; cleared as soon as one opens, so repeated
        /// refreshes open at most one.
        /// </summary>
        private bool _readyToShowNext;
        /// <summary>
        /// State found by the last Refresh; polled by RefreshOnNormalized and reset once that state
        /// expires or closes.
        /// </summary>
        private UserRef<BluelightState> _bluelightStateRef;

        public MainSceneBluelightContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);

            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void Initialize(UserReadGuard user)
        {
            var shouldShowRewardLayout = AppViewModel<MainSceneManager>.Impl.Context.AutoFirstOpening.ConditionsSatisfied;

            // If the conditions already hold, the first refresh can open the popup; otherwise
            // AfterAutoFirstOpening waits for the flag to turn true.
            _readyToShowNext = shouldShowRewardLayout.Value;

            if (!_readyToShowNext)
            {
                shouldShowRewardLayout.OnChange += AfterAutoFirstOpening;
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            var bluelightState = GetBluelightStateWithReward(user);

            // With no state carrying obtained bonuses, nothing is tracked and no popup opens.
            if (bluelightState == null)
                return;

            // Normalized refreshes run only while a rewarded state is tracked; RefreshOnNormalized
            // turns them off again.
            Subscriber.EnableOnNormalized(user);

            _bluelightStateRef = UserRef.Make(user, bluelightState);

            if (!_readyToShowNext)
                return;
            // Cleared before opening, so refreshes while the popup is up do not open a second one.
            _readyToShowNext = false;

            AppViewModel.Popups.Open(PopupType.BlueLightPopup, new BlueLightPopupContext.State
            {
                CloseCallback = result =>
                {
                    // A false result re-arms the gate and forces a refresh so the popup can show
                    // again; a true result waits for the forms chain to close via
                    // ResetBluelightInternalState.
                    if (!result)
                    {
                        _readyToShowNext = true;
                        MarkAsDirty();
                    }
                    else
                        AppViewModel.Forms.FormsChainOpened.OnChange += ResetBluelightInternalState;
                }
            });
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_bluelightStateRef.IsNull)
                return;

            var bluelightState = _bluelightStateRef.Get(user);

            // Remaining time is EndTime minus the normalized time; when EndTime equals that time
            // the result is 0 seconds, which already ends tracking, as does a Closed state.
            if ((bluelightState.EndTime - user.Normalization.Time).TotalSeconds <= 0 ||
                bluelightState.StateId == BluelightStateId.Closed)
            {
                _bluelightStateRef.Reset();
                Subscriber.DisableOnNormalized();
            }
        }

        private BluelightState GetBluelightStateWithReward(UserReadGuard user)
        {
            // Returns null when no state has a non-null, non-empty ObtainedBonusIds.
            return user.Bluelight.States.FirstOrDefault(s => s.ObtainedBonusIds != null && s.ObtainedBonusIds.Count > 0);
        }

        //reset state of controller if player continue was pressed
        private void ResetBluelightInternalState()
        {
            // Changes that leave the chain open are ignored and the handler stays attached until a
            // change to closed.
            if (AppViewModel.Forms.FormsChainOpened.Value)
                return;

            _readyToShowNext = true;
            AppViewModel.Forms.FormsChainOpened.OnChange -= ResetBluelightInternalState;

            MarkAsDirty();
        }

        /// <summary>
        /// The handler detaches only when the flag reads true, so a change to false keeps it
        /// attached. It does not mark the context dirty, so the popup waits for the next Refresh.
        /// </summary>
        private void AfterAutoFirstOpening()
        {
            var shouldShowRewardLayout = AppViewModel<MainSceneManager>.Impl.Context.AutoFirstOpening.ConditionsSatisfied;
            if (shouldShowRewardLayout.Value)
            {
                _readyToShowNext = shouldShowRewardLayout.Value;
                shouldShowRewardLayout.OnChange -= AfterAutoFirstOpening;
            }
        }
    }
}
