/*
 * Plain data describing a sector slot: an immutable grid position, taken from a SlotInfo or given
 * directly, and a mutable record of slot id, name, kind, position and size.
 */
using Assets.Core.Model.Gameplay.Static.Data;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public struct SectorSlotPos
    {
        public readonly int X;
        public readonly int Y;

        public SectorSlotPos( SlotInfo info )
        {
            X = info.X;
            Y = info.Y;
        }

        public SectorSlotPos( int x, int y )
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            // Prints, for example, "[X = 3, Y = 5]".
            return string.Format("[X = {0}, Y = {1}]", X, Y);
        }
    }

    public class SectorSlotInfo
    {
        public enum SlotKinds
        {
            /// <summary>
            /// Default is explicitly 0, so the following kinds take the values 1 through 6 in
            /// order.
            /// </summary>
            Default = 0,
            Decor,
            Robots,
            Turrets,
            Uranium,
            Titanite,
            Credits
        }

		public int SlotId;
        public string Name;
        public SlotKinds SlotKind;
        public SectorSlotPos PositionOnSector;
		public SlotSize SlotSize;
	}
}
