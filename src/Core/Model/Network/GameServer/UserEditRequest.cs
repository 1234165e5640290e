using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Managers;
using Json;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Request of a user command: the value travels under "o" of a RequestDto that also carries
    /// what the client knows and what it changed locally since the last request.
    /// </summary>
    public class UserEditRequest<TValue> : GameRequest<RequestDto>
    {
        public UserEditRequest(string method, TValue value) : base(method)
        {
            Value = value;
        }

        public TValue Value { get; private set; }

        /// <summary>
        /// The DTO is built when the request is first sent, so it takes the user's state of that
        /// moment; a retry sends the same DTO again.
        /// </summary>
        protected override void OnSending()
        {
            var dto = typeof(TValue) == typeof(Void)
                ? new RequestDto()
                : new RequestDto<TValue> { Value = Value };

            using (var user = AppModel.EditUser())
                UserRequestResponseManager.InitRequestDto(user, dto);

            Dto = dto;
            Json = JsonMain.ToJsonStr(dto);
        }
    }
}
