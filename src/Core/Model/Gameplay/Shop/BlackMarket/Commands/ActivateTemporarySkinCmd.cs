/*
 * Asks the server to activate a temporary skin by template id and applies the effects it returns.
 * Validate rejects the call when the feature is off, when a temporary skin is already active or
 * when no box exists for the id. Edit merges each returned effect into the user and schedules its
 * expiry notice, and the full-refresh path does the same without merging.
 */
using System.Collections.Generic;

using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class ActivateTemporarySkinCmd : UserEditCmd<ActivateTemporarySkinCmd.Input, ActivateTemporarySkinCmd.Output>
    {
        public ActivateTemporarySkinCmd(long skinTemplateId)
        {
            Init("TemporarySkinManager.ActivateTempSkin", new Input { SkinTemplateId = skinTemplateId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!AppModel.Settings.Features.BlackMarket.TemporarySkinsEnabled)
            {
                throw new ClientLogicException("Functionality is currently disabled");
            }
            if (user.RawGameData.CitySkinsData.TemporarySectorSkinData.CurrentActiveSkin != null)
            {
                throw new ClientLogicException("Temp skin is already activated");
            }
            Assets.Core.Model.Gameplay.SectorScene.TemporarySkinBox skinBox;
            if (!user.RawGameData.CitySkinsData.TemporarySectorSkinData.SkinBoxes.TryGetValue(input.SkinTemplateId, out skinBox))
            {
                throw new ClientLogicException("Temp skin not found");
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // With no returned effects there is nothing to apply, so the acceleration update and
            // the change event are skipped too.
            base.Edit(user, input, output);
            if (output.ActivatedEffects.IsNullOrEmpty())
            {
                return;
            }

            foreach (var effect in output.ActivatedEffects)
            {
                user.Effect.AddOrMergeEffect(effect);
                // Called once per effect, each time with the whole current effect list.
                AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
                ScheduleEffectExpirationNotification(effect);
            }
            // Runs once after the loop, so the acceleration update and the change event see every
            // merged effect.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Effect.OnEffectsChanged.Enqueue();
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
        {
            base.EditOnFullUserRefresh(user, input, output);
            if (output.ActivatedEffects.IsNullOrEmpty())
            {
                return;
            }
            // Unlike Edit, effects are not merged into user.Effect here; only the notes and
            // notifications are refreshed for them.
            foreach (var effect in output.ActivatedEffects)
            {
                AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
                ScheduleEffectExpirationNotification(effect);
            }
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Effect.OnEffectsChanged.Enqueue();
        }

        private void ScheduleEffectExpirationNotification(EffectItem effect)
        {
            // Only effects whose state is Active get a notice; an effect with no state or with
            // another state is skipped.
            if (effect.ActiveState == null || effect.ActiveState.StateOrderId != StateEffectOrderId.Active)
            {
                return;
            }
            // The notice is keyed by the effect type id as an int and fires at the state's Until
            // time.
            AppModel.LocalNotifications.ScheduleEffectExpiringNotification((int)effect.TypeId, effect.ActiveState.Until);
        }

        public class Input
        {
            [JsonAttribute("i")] public long SkinTemplateId;
        }

        public class Output
        {
            [JsonAttribute("e")] public List<EffectItem> ActivatedEffects;
        }
    }
}
