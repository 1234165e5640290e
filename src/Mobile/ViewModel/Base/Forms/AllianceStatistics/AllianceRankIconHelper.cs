using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics
{
    /// <summary>
    /// The icon sprite of each alliance rank, keyed by the rank's id. The sprite is named after
    /// the rank, so lowercased it also gives the rank's text key, e.g. "ranks-deputy".
    /// </summary>
    public static class AllianceRankIconHelper
    {
        public static readonly Dictionary<int, string> RankSprites = new Dictionary<int, string>
        {
            { (int)AllianceMemberRankId.Leader, "Leader" },
            { (int)AllianceMemberRankId.Deputy, "Deputy" },
            { (int)AllianceMemberRankId.Procurator, "Procurator" },
            { (int)AllianceMemberRankId.Elite, "Elite" },
            { (int)AllianceMemberRankId.Diplomat, "Diplomat" },
            { (int)AllianceMemberRankId.Attacker, "Attacker" },
            { (int)AllianceMemberRankId.Intelligence, "Intelligence" },
            { (int)AllianceMemberRankId.Defender, "Defender" },
            { (int)AllianceMemberRankId.Staff, "Staff" },
            { (int)AllianceMemberRankId.Recruit, "Recruit" },
            { (int)AllianceMemberRankId.Trainee, "Trainee" },
            { (int)AllianceMemberRankId.Invited, "Invited" },
        };
    }
}
