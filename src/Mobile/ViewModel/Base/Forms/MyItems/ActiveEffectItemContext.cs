using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    /// <summary>
    /// One effect of the player in the active items lists, with the time it has left. An effect
    /// without an active state, or whose time is up, counts as expired and stops ticking.
    /// </summary>
    public class ActiveEffectItemContext : RefreshableContext, ISettableContext<EffectItem>
    {
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly BoolProperty IsExpired = new BoolProperty();

        private EffectItem _effect;

        public void Set(EffectItem effect)
        {
            _effect = effect;
            TypeId.Set((int)effect.TypeId);
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadGuard user)
        {
            SetDuration(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetDuration(user);
        }

        private void SetDuration(UserReadGuard user)
        {
            var left = _effect == null || _effect.ActiveState == null
                ? TimeSpan.Zero
                : _effect.ActiveState.Until - user.Normalization.Time;
            var expired = left <= TimeSpan.Zero;
            IsExpired.Set(expired);
            Duration.Set(expired ? string.Empty : left.GetDateTimeString(DateFormatModes.ThreeValues));
            if (expired)
            {
                Subscriber.DisableOnNormalized();
            }
        }
    }
}
