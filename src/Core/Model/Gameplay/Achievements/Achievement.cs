/*
 * Per-user achievement state as sent over JSON, with an in-place update from a newer copy and a
 * hash over its fields.
 */
namespace Assets.Core.Model.Gameplay.Achievements
{
    using Common;
    using Troops;

    #region Achievement
    
    public class Achievement : IUpdatable<Achievement>
    {
        [Json.Json("i")]
        public AchievementTypeId TypeId;
        [Json.Json("l")]
        public int Level;
        [Json.Json("r")]
        public bool IsRead;
        [Json.Json("a")]
        public bool IsPrizeAvailable;
        [Json.Json("p")]
        public double GoldMoneyPrize;
        [Json.Json("t")]
        public Troops Troops;
        [Json.Json("e")]
        public int SkillPoints;
        [Json.Json("s")]
        public Resources Resources;

        /// <summary>
        /// Copies every field except TypeId from other.
        /// </summary>
        public void Update(UserEditGuard user, Achievement other)
        {
            Level = other.Level;
            IsRead = other.IsRead;
            IsPrizeAvailable = other.IsPrizeAvailable;
            GoldMoneyPrize = other.GoldMoneyPrize;
            SkillPoints = other.SkillPoints;
            Resources = other.Resources;
            Troops = other.Troops;
        }

        /// <summary>
        /// Folds each field into the hash by multiplying by 397 and XOR-ing, relying on unchecked
        /// integer overflow; a null Resources or Troops adds 0. Example: TypeId 2 and Level 3 give
        /// 2*397=794, then 794^3=793 before SkillPoints is folded in. Reordering or adding fields
        /// changes every hash.
        /// </summary>
        public int CalcHash()
        {
            var hash = (int)TypeId;
            hash = (hash*397) ^ Level;
            hash = (hash*397) ^ SkillPoints;
            hash = (hash*397) ^ IsRead.GetHashCode();
            hash = (hash*397) ^ IsPrizeAvailable.GetHashCode();
            hash = (hash*397) ^ GoldMoneyPrize.GetHashCode();
            hash = (hash*397) ^ (Resources == null ? 0 : Resources.GetHashCode());
            hash = (hash*397) ^ (Troops == null ? 0 : Troops.GetHashCode());
            return hash;
        }
    }
    
    #endregion
}
