using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;

namespace Assets.Mobile.ViewModel.Military.Forms.BuildingShop
{
    /// <summary>
    /// Building shop of the Military flavour: the base tabs, and the buildings that stand outside
    /// the sector, each with the user's building of that type when there is one.
    /// </summary>
    public class MilitaryBuildingShopContext : BuildingShopContext
    {
        public readonly ContextList<MilitaryExternalBuildingShopItemContext> OutsideBuildings = new ContextList<MilitaryExternalBuildingShopItemContext>();

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.ExternalBuildings.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Buildings outside the sector need no slot, so the base checks are skipped.
            if (CurrentState.TabToOpen != Tabs.OutsideBuildings)
            {
                base.Refresh(user);
                return;
            }

            TitleText.SetLocalizedValue("forms-buildingShop-title");
            IsShowDefensiveBuildings.Set(false);
            // When the index already matches, OnChange would not fill the list.
            if (TabIndex.Value == (int) Tabs.OutsideBuildings)
                FillOutsideBuildings(user);
            else
                TabIndex.Set((int) Tabs.OutsideBuildings);
        }

        protected override void ChangeTab(UserReadGuard user)
        {
            if (TabIndex.Value != (int) Tabs.OutsideBuildings)
            {
                base.ChangeTab(user);
                return;
            }

            CurrentState.TabToOpen = Tabs.OutsideBuildings;
            FillOutsideBuildings(user);
        }

        private void FillOutsideBuildings(UserReadGuard user)
        {
            var buildings = user.ExternalBuildings.GetAllBuildings();
            OutsideBuildings.Set(user, StaticData.Current.ExternalSlotsData.BuildingTypes
                .Select(type => new MilitaryExternalBuildingShopItemContext.Data
                {
                    BuildingType = type,
                    Building = buildings == null ? null : buildings.FirstOrDefault(b => b.TypeId == type.TypeId)
                }));
        }
    }
}
