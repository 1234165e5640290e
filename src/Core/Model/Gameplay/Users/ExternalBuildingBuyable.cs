/*
 * Holds whether an external building can be bought, the resources and required objects still
 * missing, and an event for announcing changes. Callers set the public fields, and nothing here
 * raises OnChanged.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Users
{
    public class ExternalBuildingBuyable
    {
        public BuyableStatus Status;

        public ExternalBuildingPrice MissingResources;
        public ICollection<RequiredObject> MissingObjects;

        public UserEvent OnChanged = new UserEvent("ExternalBuildingBuyable.OnChanged");
    }
}
