using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Commands
{
    /// <summary>
    /// Searches the alliances of a flags tournament by name, in one league or, when the league is
    /// null, in all of them. The answer maps each alliance found to its league; their alliance
    /// and owner notes are merged into the note caches.
    /// </summary>
    public class FindAllianceInTournamentByNameCmd
        : GameCmd<FindAllianceInTournamentByNameCmd.Input, FindAllianceInTournamentByNameCmd.Output>
    {
        public FindAllianceInTournamentByNameCmd(string name, int prototypeId, int? league)
        {
            Init("AllianceTactics.FindAllianceInTournamentByName", new Input
            {
                Name = name,
                PrototypeId = prototypeId,
                League = league
            });
        }

        protected override void OnOk(Output result)
        {
            if (result == null) return;
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
        }

        public class Input
        {
            [JsonAttribute("n")] public string Name;
            [JsonAttribute("i")] public int PrototypeId;
            [JsonAttribute("l")] public int? League;
        }

        public class Output
        {
            /// <summary>
            /// Null or empty when nothing matches.
            /// </summary>
            [JsonAttribute("r")] public Dictionary<long, int> AllianceIdToLeague;
            [JsonAttribute("a")] public List<AllianceNote> AllianceNotes;
            [JsonAttribute("o")] public List<UserNote> AllianceOwners;
        }
    }
}
