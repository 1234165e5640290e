/*
 * Buys an alliance extension. PreEdit takes the extension price from the user's resources before
 * the server answers, and Undo adds the same price back.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceExtendCmd : UserEditCmd<AllianceExtendCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("a")]
            public long AllianceId;
            [JsonAttribute("i")]
            public int ExtensionId;
        }

        /// <summary>
        /// Kept so PreEdit and Undo use the same Price. Only the extension's Id is sent to the
        /// server.
        /// </summary>
        private readonly AllianceExtension _extension;

        public AllianceExtendCmd(long allianceId, AllianceExtension extension)
        {
            _extension = extension;
            EventCategory = EventCategory.Alliance;
            Init("Alliance.Extend", new Input
            {
                AllianceId = allianceId,
                ExtensionId = extension.Id
            });
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_extension.Price);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_extension.Price);

            return false;
        }
    }
}
