/*
 * Compile-time int constants naming the prototype ids of feature quests: two purchase promos,
 * account binding, a virality achievement, a friend invite, four alliance-city steps, and entering
 * the mobile or web version.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public class FeatureQuestId
    {
        public const int BuyGunPromo = 70760;
        public const int BuyImmortalsPromo = 70631;
        public const int BindAccount = 70759;
        public const int ViralityAchievement = 70756;
        public const int FbInviteFriendPrototypeId = 70502;
        public const int CreateAllianceCityPrototypeId = 70712;
        public const int OpenAllianceCityPrototypeId = 70713;
        public const int SendReinforcementToAllianceCityPrototypeId = 70714;
        public const int UpgradeAllianceCityPrototypeId = 70715;
        public const int EnterMobileVersionPrototypeId = 80393;
        public const int EnterWebVersionPrototypeId = 80394;
    }
}
