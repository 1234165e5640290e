/*
 * A JSON-serialized record of a sector extension's side length, price and required friend count,
 * with value equality over all three fields.
 */
namespace Assets.Core.Model.Gameplay.SectorScene
{
    using Json;

    public class SectorExtension
    {
        public SectorExtension()
        {
        }

        public SectorExtension(int sideLength, Common.Resources price, int requiredFriends)
        {
            this.SideLength = sideLength;
            this.Price = price;
            this.RequiredFriends = requiredFriends;
        }

        [Json("x")]
        public int SideLength;

        [Json("p")]
        public Common.Resources Price;

        [Json("f")]
        public int RequiredFriends;

        public bool Equals(SectorExtension other)
        {
            // Null is never equal, and the same instance is always equal without comparing any
            // fields.
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return SideLength == other.SideLength && Price.Equals(other.Price) && RequiredFriends.Equals(other.RequiredFriends);
        }
    }
}
