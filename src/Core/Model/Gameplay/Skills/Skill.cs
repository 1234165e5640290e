/*
 * One skill owned by the user: its type id and its construction state, which holds both the level
 * and any running improvement.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Skills
{
    public class Skill : IUpdatable<Skill>
    {
        [JsonAttribute("t")]
        public int TypeId;
        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionInfo;

        private SkillType _type;

        public SkillType SkillType => _type ?? (_type = StaticData.Current.SkillData.GetSkillType(TypeId));
        /// <summary>
        /// Reads the cached _type, so it is false until SkillType has been read at least once.
        /// </summary>
        public bool IsMaxLevel => _type != null && ConstructionInfo != null && ConstructionInfo.Level == _type.LevelsCount;

        public void Update(UserEditGuard user, Skill other)
        {
            // Compared before the merge below, since merging overwrites the level being checked.
            bool levelUp = ConstructionInfo.Level != other.ConstructionInfo.Level;
            if (levelUp)
            {
                user.Notifications.SkillResearchCompleted(this);
                user.Skills.OnChanged.Enqueue(this);
            }
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo, null);
        }

        public int CalcHash()
        {
            // Multiplication binds tighter than ^: type 2 with a null ConstructionInfo gives 794.
            return TypeId * 397 ^ (ConstructionInfo == null ? 0 : ConstructionInfo.CalcHash());
        }
    }
}
