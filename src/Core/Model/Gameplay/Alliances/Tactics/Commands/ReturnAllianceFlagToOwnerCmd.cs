using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Commands
{
    /// <summary>
    /// Gives a flag the user's alliance city holds in a tournament back to the city it was taken
    /// from. On success the flag leaves the city's tournament flags.
    /// </summary>
    public class ReturnAllianceFlagToOwnerCmd : GameCmdNoResult<ReturnAllianceFlagToOwnerCmd.Input>
    {
        private readonly int _tournamentId;
        private readonly long _flagOwnerCityId;

        public ReturnAllianceFlagToOwnerCmd(int tournamentId, long cityId, long flagOwnerCityId)
        {
            _tournamentId = tournamentId;
            _flagOwnerCityId = flagOwnerCityId;
            Init("AllianceTactics.ReturnFlagToOwner", new Input
            {
                TournamentId = tournamentId,
                CityId = cityId,
                FlagOwnerCityId = flagOwnerCityId
            });
        }

        protected override void OnOk()
        {
            using (UserEditGuard user = AppModel.EditUser())
            {
                var flags = user.Alliance.City.TournamentFlags;
                // The city may have lost its tournament data meanwhile; the server has returned
                // the flag all the same.
                if (flags == null) return;
                if (flags.RemoveAll(f => f.TournamentId == _tournamentId && f.OwnerCityId == _flagOwnerCityId) > 0)
                    user.Alliance.City.OnChanged.Enqueue();
            }
        }

        public class Input
        {
            [JsonAttribute("t")]
            public int TournamentId;
            [JsonAttribute("c")]
            public long CityId;
            [JsonAttribute("o")]
            public long FlagOwnerCityId;
        }
    }
}
