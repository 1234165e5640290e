using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Response of a user command: Dto holds the user refresh, Value the command's own result
    /// (left default when the result type is Void).
    /// </summary>
    public class UserEditResponse<TValue> : GameResponse<ResponseDto>
    {
        public TValue Value { get; private set; }

        protected override void OnJsonOk()
        {
            if (typeof(TValue) == typeof(Void))
            {
                ParseJson<ResponseDto>();
            }
            else
            {
                var dto = ParseJson<ResponseDto<TValue>>();
                Value = dto.Value;
            }
        }
    }
}
