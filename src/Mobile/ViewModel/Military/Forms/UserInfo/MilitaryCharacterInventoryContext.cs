/*
 * Drives the military inventory screen on top of the shared inventory context. It adds hero level
 * progress, a wizard hint toward the cheapest selectable item, and a panel for empty slots. Each
 * refresh runs the base refresh first and then rebuilds level progress from the static level
 * thresholds. The empty-slot panel opens on item selection and closes on the next selection, its
 * own hide handler, or when keys info opens.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
  public class MilitaryCharacterInventoryContext : CharacterInventoryContext
  {
    public readonly BoolProperty HasEnoughItems = new BoolProperty();
    public readonly BoolProperty ShowEmptySlotInfo = new BoolProperty();
    public readonly IntProperty HeroLevel = new IntProperty();
    public readonly LongProperty CurrentHeroExperience = new LongProperty();
    public readonly LongProperty MaxHeroExperience = new LongProperty();
    public readonly BoolProperty IsMaxHeroLevel = new BoolProperty();

    public MilitaryCharacterInventoryContext() : base(new MilitaryInventoryItemInfoContext())
    {
    }

    protected override void Refresh(UserReadGuard user)
    {
      base.Refresh(user);
      SetHeroLevelInfo(user);
    }

    private void SetHeroLevelInfo(UserReadGuard user)
    {
      var allPoints = StaticData.Current.UserLevelData.PointsForLevel;
      // Thresholds are cumulative experience. Entry level-1 is where the current level began and
      // entry level is where the next one begins. Past the end of the table the next threshold is
      // 0, which marks the max level. Example: thresholds [100, 250, 500], level 1 and experience
      // 180 give 80 of 150.
      long nextLevelPoints = user.Experience.Level >= allPoints.Length ? 0 : allPoints[user.Experience.Level];
      long currentLevelPoints = user.Experience.Level <= 0 ? 0 : allPoints[user.Experience.Level - 1];
      var curHeroExp = user.Experience.Experience - currentLevelPoints;
      var maxHeroExp = nextLevelPoints - currentLevelPoints;

      HeroLevel.Set(user.Experience.Level);
      CurrentHeroExperience.Set(curHeroExp);
      MaxHeroExperience.Set(maxHeroExp);
      IsMaxHeroLevel.Set(nextLevelPoints == 0);
    }

    protected override void SetPropertiesForWizard(UserReadGuard user)
    {
      var allSlotsWithItems = MainStore.Slots.List.Where(s => s.CanBeSelected).ToList(); // Все слоты с доступными предметами
      HasItemsToPowder.Set(allSlotsWithItems.Count > 0);
      // The left and right lists each add at most one selectable slot, or null. So the count of
      // two is met by main store items plus another store item or a side slot.
      allSlotsWithItems.Add(LeftSlots.List.FirstOrDefault(s => s.CanBeSelected));
      allSlotsWithItems.Add(RightSlots.List.FirstOrDefault(s => s.CanBeSelected));
      HasEnoughItems.Set(HasItemsToPowder && allSlotsWithItems.Count(i => i != null && i.CanBeSelected) >= 2);
      HasItemsToUse.Set(HasItemsToPowder || allSlotsWithItems.Count(i => i != null && i.CanBeSelected) > 0);

      if (!HasItemsToUse) return;

      // Nulls sort last and the other slots ascend by item value, so the first selectable slot
      // holds the cheapest item.
      allSlotsWithItems.Sort((a, b) =>
      {
        if (a == null) return b == null ? 0 : 1;
        if (b == null) return -1;
        return a.InventoryItem.Value.CompareTo(b.InventoryItem.Value);
      });

      // Самые дешевые предметы
      var firstSelectableSlot = allSlotsWithItems.FirstOrDefault(s => s != null && s.CanBeSelected);
      if (firstSelectableSlot == null) return;
      foreach (var slot in allSlotsWithItems)
      {
        if (slot == null) continue;
        // Every slot holding that same item is marked, and the mark is cleared on all the others.
        slot.MarkAsWizardTarget(slot.InventoryItem == firstSelectableSlot.InventoryItem);
      }
    }

    //Логика при выделении предмета
    protected override void ProcessItemSelection(InventorySlotItem item)
    {
      base.ProcessItemSelection(item);

      // A null selection hides the panel, and so does a slot that is locked or holds a chest.
      if (item != null && !item.ContainsItem && !item.ContainsChest && !item.Locked)
      {
        ShowEmptySlotInfo.Set(true);
        return;
      }

      ShowEmptySlotInfo.Set(false);
    }

    public void OnRadarClick()
    {
      AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
    }

    public void OnHideEmptySlotInfo()
    {
      ShowEmptySlotInfo.Set(false);
    }

    public override void OnOpenKeysInfo()
    {
      base.OnOpenKeysInfo();
      OnHideEmptySlotInfo();
    }
  }
}
