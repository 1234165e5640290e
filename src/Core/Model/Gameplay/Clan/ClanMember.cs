/*
 * Stores clan membership and invitation records under short JSON keys. Each record's hash mixes
 * its fields by multiplying by 397 and XOR, and UserClanData.CalcHash folds these hashes into one
 * value.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Clan
{
    public class ClanInvitation
    {
        [JsonAttribute("u")]
        public long InviterUserId;
        [JsonAttribute("t")]
        public System.DateTime Time;

        public override int GetHashCode()
        {
            return InviterUserId.GetHashCode() * 397 ^ Time.GetHashCode();
        }
    }

    public class ClanMember
    {
        [JsonAttribute("u")]
        public long UserId;
        [JsonAttribute("s")]
        public ClanMemberState State;
        [JsonAttribute("b")]
        public bool ReceiveBattleReports;

        public override int GetHashCode()
        {
            var hash = UserId.GetHashCode();
            hash = hash * 397 ^ (int) State;
            hash = hash * 397 ^ ReceiveBattleReports.GetHashCode();
            return hash;
        }
    }
}
