/*
 * Fills one row of a building's level list from a zero-based index. The shown level number is
 * one-based, and the row is flagged when it is the building's current level or its last entry in
 * LevelInfos. The bonus shown is taken from that same LevelInfos entry.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings
{

  public class ExternalBuildingLevelInfoItemContext : SimpleContext, ISettableContext2<ExternalBuildingLevelInfoItemContext.State>
  {
    public readonly StringProperty Level = new StringProperty();
    public readonly BoolProperty IsCurrentLevel = new BoolProperty();
    public readonly BoolProperty IsMaxLevel = new BoolProperty();
    public ExternalBuildingLevelBonusContext Bonus = new ExternalBuildingLevelBonusContext();

    public void Set(UserReadGuard user, ExternalBuildingLevelInfoItemContext.State state)
    {
      Level.Set(state.Index + 1);
      // CurrentLevel counts from one, so CurrentLevel 3 marks the row with Index 2. A CurrentLevel
      // of 0 marks no row.
      IsCurrentLevel.Set(state.Index == state.CurrentLevel - 1);
      IsMaxLevel.Set(state.Index == (state.BuildingType.LevelInfos.Count - 1));

      Bonus.Set(state.BuildingType.LevelInfos[state.Index]);
    }

    public class State
    {
      public ExternalBuildingType BuildingType;
      public int Index;
      public int CurrentLevel;
    }
  }
}
