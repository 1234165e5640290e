using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Managers;
using Assets.Core.Model.Network.HttpServer.Failover;

namespace Assets.Core.Model.Gameplay.AutoRefresh
{
    /// <summary>
    /// The periodic refresh of the user thread: it brings the user up to date like any user
    /// command, and chat, journal and tracked map with it. It does not go through the user edit
    /// queue, so it never blocks the UI, and its errors show a dialog only when a relogin is
    /// needed.
    /// </summary>
    public class AutoRefreshCmd : BaseGameCmd<UserEditRequest<AutoRefreshRequestDto>, UserEditResponse<AutoRefreshResponseDto>>
    {
        public AutoRefreshCmd()
        {
            var input = new AutoRefreshRequestDto();
            AppModel.Chat.AutorefreshStarting(input);
            AppModel.Journal.AutorefreshStarting(input);
            AppModel.TrackedMap.AutorefreshStarting(input);
            HttpFailoverByGameServer.AutorefreshStarting(input);
            Request = new UserEditRequest<AutoRefreshRequestDto>("AutoRefresh", input);
        }

        protected override void OnOk()
        {
            using (var user = AppModel.EditUser())
                UserRequestResponseManager.ProcessResponseDto(user, Response.Dto);

            var output = Response.Value;
            if (output == null)
                return;
            AppModel.Chat.AutorefreshSucceed(output);
            AppModel.Journal.AutorefreshSucceed(output);
            AppModel.TrackedMap.AutorefreshSucceed(output);
        }

        protected override void OnError(FaultDto faultDto)
        {
            if (Request.Dto != null)
            {
                using (var user = AppModel.EditUser())
                    UserRequestResponseManager.UndoRequestDto(user, Request.Dto);
            }
            HandleError(faultDto, ErrorSource.AutoRefresh, true);
        }
    }
}
