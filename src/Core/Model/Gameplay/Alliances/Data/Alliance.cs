/*
 * Top-level alliance record: id, name, segment and rating fields plus the nested AllianceGameData.
 * Update copies the scalar fields straight from other and passes GameData through
 * UpdatableUtils.Update with the edit guard, so nested changes follow that helper's handling.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class Alliance : IUpdatable<Alliance>
    {
        [Json("i")]
        public long Id;
        [Json("n")]
        public string Name;
        [Json("s")]
        public int SegmentId;
        [Json("p")]
        public int RatingLevelPos;
        [Json("v")]
        public double RatingValue;
        [Json("d")]
        public AllianceGameData GameData;

        public Alliance()
        {
        }

        #region Update

        public void Update(UserEditGuard user, Alliance other)
        {
            Id = other.Id;
            Name = other.Name;

            RatingValue = other.RatingValue;
            RatingLevelPos = other.RatingLevelPos;
            SegmentId = other.SegmentId;

            UpdatableUtils.Update(user, ref GameData, other.GameData);
        }

        public int CalcHash()
        {
            return 0;
        }

        #endregion
    }
}
