/*
 * Serializable skill record with short JSON keys, merged in place from another instance and hashed
 * for comparison. Update copies both counters, then merges the skill list by TypeId through
 * UpdatableUtils.UpdateAll. Both of its callbacks enqueue the skill on the user's
 * Skills.OnChanged. CalcHash folds points, discard count and the skills hash together.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Skills {
    public class UserSkillData : IUpdatable<UserSkillData>  {

        [JsonAttribute("s")]
        public List<Skill> Skills;

        [JsonAttribute("p")]
        public int SkillPoints;
        [JsonAttribute("d")]
        public int PointDiscardsCount;

        public void Update(UserEditGuard user, UserSkillData other) {
            
            SkillPoints = other.SkillPoints;
            PointDiscardsCount = other.PointDiscardsCount;

            // Skills are matched by TypeId, so the list must not hold two skills of one type for
            // the merge to pair them correctly.
            UpdatableUtils.UpdateAll(
                                user,
                                ref Skills,
                                other.Skills,
                                (t, o) => t.TypeId == o.TypeId,
                                (u, skill) => u.Skills.OnChanged.Enqueue(skill),
                                (u, skill) => u.Skills.OnChanged.Enqueue(skill)
                               );
        }

        public int CalcHash() {
            // Multiplying by 397 before each xor makes field order matter: swapped SkillPoints and
            // PointDiscardsCount values give different hashes.
            var hash = SkillPoints;
            hash = (hash * 397) ^ PointDiscardsCount;

            hash = (hash * 397) ^ UpdatableUtils.CalcHash(Skills, o => o.CalcHash());
            return hash;
        }

    }
}
