using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

    /// <summary>
    /// Реализует процесс установки и обновления размера коллекции содержащую типы юнитов, доступных для тренировки BaseUnitShopTabContext.
    /// Содержит процесс тренировки {availabilityItems}UnitShopAvailabilityContext. 
    /// </summary>
    public class UnitShopExtendedTabContext : UnitShopTabContext
    {
		public readonly ContextList<UnitShopAvailabilityContext> AvailabilityItems = new ContextList<UnitShopAvailabilityContext>();

        public UnitShopExtendedTabContext(UnitShopBaseContext.Tab tab)
			:base(tab)
        {
        }

		/// <summary>
		/// Выставляет количество объектов в коллекции AvailabilityItems, 
		/// в соотвествии с количеством типов групп юнитов, для каждого типа юнита создает группу юнитов {availabilityItems}UnitShopAvailabilityContext.
		/// </summary>
		protected override void Initialize(UserReadGuard user)
		{
			// Availability rows are created once, one per group id of this tab. Refresh does not
			// rebuild them.
			AvailabilityItems.Set(this.CurrentGroupsIds);
		}

		/// <summary>
		/// Выставляет количество объектов в коллекции Collection, в соотвествии с типами юнитов, доступными для тренировки. 
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
            // The unit list is rebuilt on each refresh from the troops for this tab, as
            // UnitShopItemExtendedContext items.
            Collection.GetSetter(this.GetTroopsForCurrentTab(user)).Set<UnitShopItemExtendedContext>();
		}
	}
}
