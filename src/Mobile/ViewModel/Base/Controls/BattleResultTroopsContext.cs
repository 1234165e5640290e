/*
 * Shows a battle's troops (totals, with losses where given) through the TroopsContext base, and
 * chooses an empty-state text that says which data was missing. Each Set overload converts the
 * per-type counts with TroopsFilterHelper, builds a Params filter and passes both to the base Set.
 * The stored totals, losses and custom text are state shared with the GetEmptyText override, so a
 * Set call must come before that text is read.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class BattleResultTroopsContext : TroopsContext
    {
        private Troops _troopsTotal; 
        private Troops _troopsLooses; 
        private string _customEmptyText;

        public bool HasLossesForHospital { get; private set; }

        public void Set(UserReadGuard user, Troops total, string emptyText, TroopsOwnerType ownerType)
        {
            // Stored before delegating so that GetEmptyText returns it in place of every other
            // empty-state text while it is non-empty.
            _customEmptyText = emptyText;
            Set(user, total, ownerType);
        }
        public void Set(UserReadGuard user, Troops total, TroopsOwnerType ownerType)
        {
            var dataParams = new Params
            {
                KindIdTypes = new[] {TroopsKindId.All},
                OwnerType = ownerType,
            };

            // Losses are passed as null and the last flag as false, unlike the losses overload,
            // which passes true.
            var troops = TroopsFilterHelper.ConvertTroopsList(total != null ? total.CountByType : null, null, false); 
            Set(user, troops, dataParams);
        }

        public void Set(UserReadGuard user, Troops total, Troops looses, TroopsOrderId orderId, 
            TroopsOwnerType ownerType, TroopsKindId kindId = TroopsKindId.All)
        {
            _troopsTotal = total;
            _troopsLooses = looses;

            // These are the same three conditions GetEmptyText checks, so a null troop list always
            // comes with a matching message. Example: total null and losses with entries is not
            // "no data"; the list is then built from losses alone.
            var hasNoData = (total == null && looses == null) ||
                ((total != null && total.IsEmpty) || (looses != null && looses.IsEmpty && total == null));

            var troops = hasNoData ? null : TroopsFilterHelper.ConvertTroopsList(
                total != null ? total.CountByType : null,
                looses != null ? looses.CountByType : null, true);

            var dataParams = new Params
            {
                KindIdTypes = new[] { kindId },
                OwnerType = ownerType,
                OrderId = orderId
            };

            Set(user, troops, dataParams);
            // Computed after the base Set. True only for non-empty losses that are not made up of
            // robots alone.
            HasLossesForHospital = looses != null && !looses.IsEmpty && !TroopsInfoHelper.CheckTroopsIsOnlyRobots(looses);
        }

        protected override string GetEmptyText(Params data)
        {
            if (!string.IsNullOrEmpty(_customEmptyText))
            {
                return Localizer.Instance.Localize(_customEmptyText);
            }

            if (_troopsTotal == null && _troopsLooses == null)
            {
                return Localizer.Instance.Localize("forms-commandCenter-no_army_data");
            }

            if (_troopsTotal != null && _troopsTotal.IsEmpty)
            {
                return Localizer.Instance.Localize(data.OrderId == TroopsOrderId.Intelligence 
                    ? "forms-commandCenter-no_intelligence" : "forms-commandCenter-no_army");
            }

            if (_troopsLooses != null && _troopsLooses.IsEmpty && _troopsTotal == null)
            {
                return Localizer.Instance.Localize("forms-commandCenter-no_losses");
            }

            return Localizer.Instance.Localize("forms-commandCenter-NoTroops");
        }
    }
}
