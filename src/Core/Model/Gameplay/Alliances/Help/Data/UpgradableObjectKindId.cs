/*
 * Serializable kinds of upgradable object, with implicit values from Building 0 to
 * ExternalBuilding 6.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
	[Serializable]
	public enum UpgradableObjectKindId {
		Building,
		Technology,
		Drawing,
		Troops,
		Artifact,
		InventoryItem,
        ExternalBuilding
	}
}
