/*
 * Captures an external building's broken and deploying flags and its slot once, at construction,
 * and private setters keep that snapshot fixed afterward.
 */
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;

namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings {
  public class ExternalBuildingUndoState {
    public ExternalBuildingUndoState(ExternalBuilding building, ExternalSlot slot) {
      Building = building;
      // These booleans are copied here, so later changes to the building don't alter them, unlike
      // the Building reference.
      WasBroken = building.IsBroken;
      WasDeploying = building.IsDeploying;
      Slot = slot;
    }

    public ExternalBuilding Building { get; private set; }
    public bool WasBroken { get; private set; }
    public bool WasDeploying { get; private set; }
    public ExternalSlot Slot { get; private set; }
  }
}
