using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Messages.Commands
{
    /// <summary>
    /// Fetches the newest reports of the given advisers. It is skipped once the repository marks
    /// all of them as requested.
    /// </summary>
    public class GetNewestMessagesCmd : BaseMessageWrapperCmd<GetNewestMessagesCmd.Input>
    {
        private readonly AdviserTypeId[] _adviserTypes;

        public GetNewestMessagesCmd(params AdviserTypeId[] adviserTypes) : base("Messages.GetNewestMessages")
        {
            _adviserTypes = adviserTypes;
        }

        protected override bool ResultCached()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return _adviserTypes.All(adviserType => user.Messages.Repository.IsReportsRequested(adviserType));
            }
        }

        protected override MessageCmd<Input> CreateCommand()
        {
            return new RealCmd(_adviserTypes);
        }

        public class Input
        {
            [Json.Json("a")] public List<AdviserTypeId> AdviserTypes;
        }

        private class RealCmd : MessageCmd<Input>
        {
            private readonly AdviserTypeId[] _adviserTypes;

            public RealCmd(AdviserTypeId[] adviserTypes)
            {
                _adviserTypes = adviserTypes;
                Init("Messages.GetNewestMessages", new Input { AdviserTypes = adviserTypes.ToList() });
            }

            protected override void OnOk(UserEditGuard user, List<Message> result)
            {
                // Marked only on success, so a failed fetch is retried on the next call.
                foreach (var adviserType in _adviserTypes)
                    user.Messages.Repository.SetReportsRequested(adviserType);
            }
        }
    }
}
