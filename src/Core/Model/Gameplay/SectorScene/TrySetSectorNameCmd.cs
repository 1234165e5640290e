/*
 * Checks with CheckUserNameNotTakenCmd that the name is valid and free, and only then runs
 * SetSectorNameCmd, reporting both steps through one Notifier.
 */
using Assets.Core.Model.Network.GameServer;



namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class TrySetSectorNameCmd : WrapperCmd<CheckUserNameNotTakenCmd.Output>
    {
        private readonly string _requestedName;
        private readonly bool _buyItem;

        public TrySetSectorNameCmd(string newName, bool buyItem = false) : base("TrySetSectorNameCmd")
        {
            _requestedName = newName;
            _buyItem = buyItem;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();

            var cmd = new CheckUserNameNotTakenCmd(_requestedName);
            cmd.IfOk(c =>
            {
                var checkCmd = (CheckUserNameNotTakenCmd)c;
                ResultDto = checkCmd.Response.Dto;

                // An invalid or taken name still ends as OK, with no rename. Callers have to read
                // ResultDto.InvalidName and ResultDto.Taken to tell these cases apart.
                if (ResultDto.InvalidName || ResultDto.Taken)
                {
                    Notifier.OnOk();
                    Notifier.OnFinished();
                    return;
                }

                var setNameCmd = new SetSectorNameCmd(_requestedName, _buyItem);
                setNameCmd.IfOk(cc =>
                {
                    Notifier.OnOk();
                })
                .IfError(cc =>
                {
                    Notifier.OnError();
                })
                .IfFinished(cc =>
                {
                    Notifier.OnFinished();
                })

                .Execute();
            })
            .IfError(c =>
            {
                // When the check fails no rename is tried, so the command finishes here. On the
                // rename path OnFinished comes from SetSectorNameCmd's IfFinished instead.
                Notifier.OnError();
                Notifier.OnFinished();
            })

            .Execute();
        }
    }
}
