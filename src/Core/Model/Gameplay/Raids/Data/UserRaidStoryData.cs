/*
 * Keeps per-story progress by story id. Update takes the newer copy's dictionary reference whole
 * rather than merging its entries.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class UserRaidStoryData : IUpdatable<UserRaidStoryData>
    {
        [Json("s")]
        public Dictionary<int, UserStoryInfo> StoryInfoById;

        public void Update(UserEditGuard user, UserRaidStoryData other)
        {
            StoryInfoById = other.StoryInfoById;
        }

        public int CalcHash()
        {
            // * binds tighter than ^, so this is (hash of the keys × 397) XOR the hash of the
            // CompletedStep values, where a null value counts as 0.
            unchecked
            {
// ReSharper disable RedundantNameQualifier
                return UpdatableUtils.CalcHash(StoryInfoById.Keys) * 397 ^ UpdatableUtils.CalcHash(StoryInfoById.Values, s => s == null ? 0 : s.CompletedStep);
// ReSharper restore RedundantNameQualifier
            }
        }
    }
}
