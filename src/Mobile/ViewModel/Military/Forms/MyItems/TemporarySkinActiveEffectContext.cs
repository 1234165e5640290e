/*
 * View-model contexts for the active-effect entry of a temporary sector skin.
 * ActiveEffectBaseContext holds the shared active flag, type, name and duration. The skin context
 * refreshes when effects or the sector skin change. On each refresh it rebuilds its skin list and
 * name, and while the effect is active it also recomputes the remaining duration on every
 * normalized refresh. When no expiration date exists, it stops those refreshes and clears the
 * duration.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Military.Forms.MyItems
{
    public class ActiveEffectBaseContext : RefreshableContext
    {
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly IntProperty EffectType = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();

        public ActiveEffectBaseContext()
            : base()
        {
        }
    }

    public class TemporarySkinActiveEffectContext : ActiveEffectBaseContext
    {
        public readonly TemporarySkinInfoContext ActiveItem = new TemporarySkinInfoContext();
        public readonly ContextList<TempSkinStoreItemContext> Items = new ContextList<TempSkinStoreItemContext>();

        public TemporarySkinActiveEffectContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable(user.Sector.OnSkinChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var effect = user.Effect.GetActiveEffectForCurrentUser(EffectTypeId.TemporarySectorSkin);
            IsActive.Set(effect != null);
            // When Impl is null the ?. operator yields null, and that null is passed to Items.Set.
            Items.Set(user, AppViewModel<ITemporarySectorSkinHelper>.Impl?.GetSkins(user));
            Name.Set(Localizer.Instance.Localize("forms-myItems-boostsTab-temporarySkin"));
            if (!IsActive)
            {
                return;
            }
            // With no skins in the list, the active item is filled from the current user instead.
            if (Items.Count == 0)
            {
                ActiveItem.Set(user, new TemporarySkinInfoContext.Info { UseCurrentUser = true });
            }
            // Normalized refreshes are enabled only while the effect is active, and
            // ProcessActiveEffect runs at once so Duration is set without waiting for the next
            // normalized refresh.
            Subscriber.EnableOnNormalized(user);
            ProcessActiveEffect(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            ProcessActiveEffect(user);
        }

        private void ProcessActiveEffect(UserReadGuard user)
        {
            var skinEnd = user.Sector.GetActiveTempSkinExpiratonDate();
            if (!skinEnd.HasValue)
            {
                // A missing expiration date ends the display: normalized refreshes stop, Duration
                // is emptied and IsActive is forced false, even if the effect lookup found an
                // effect.
                Subscriber.DisableOnNormalized();
                Duration.Set(string.Empty);
                IsActive.Set(false);
                return;
            }
            // The remaining time is the expiry minus normalized time. For example, an expiry of
            // 10:00 at a normalized time of 9:15 leaves 45 minutes, which is shown in the full
            // format.
            var timeDef = skinEnd.Value - user.Normalization.Time;
            Duration.Set(FormatHelper.GetDateTimeString(timeDef, DateFormatModes.Full, false, false, false, false));
        }
    }
}
