/*
 * Embassy emitters context that sets its localized title and fills Pirates with troop items for
 * object types 53 to 56.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Nords.Forms.Embassy
{
    public class NordsAllianceEmittersContext : AllianceEmittersContext
    {
        public readonly Collection<TroopItemContext> Pirates = new Collection<TroopItemContext>();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-embassy-emitters-title");

            // Each id becomes its own TroopItemContext, set with a new TroopsCount. The list keeps
            // the four types in this order.
            Pirates.Set(new[] { 53, 54, 55, 56 }.Select(i =>
            {
                var item = new TroopItemContext();
                item.Set(user, new TroopItemContext.Params
                {
                    Sot = StaticData.GetObjectType(i),
                    Count = new TroopsCount(),
                });
                return item;
            }));
        }
    }
}
