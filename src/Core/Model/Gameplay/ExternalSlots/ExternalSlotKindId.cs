/*
 * Ids for external slot kinds; only Building, with value 0, is defined.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots{
	public enum ExternalSlotKindId{
		Building = 0
	}
}
