using System;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;

namespace Assets.Core.Model.Network.ViberServer
{
    public class ViberResponse<TDto> : ViberResponse
        where TDto : ViberDto
    {
        public TDto Dto { get; private set; }

        protected override ViberDto Parse(string json)
        {
            Dto = JsonMain.FromJsonStr<TDto>(json);
            return Dto;
        }
    }

    /// <summary>
    /// A reply whose status is not Success is a fault with that status as its code.
    /// </summary>
    public abstract class ViberResponse : HttpResponse
    {
        public FaultDto FaultDto { get; private set; }

        protected abstract ViberDto Parse(string json);

        public bool InitJsonOnOk()
        {
            if (HttpData == null)
                throw new Exception("Response JSON is null");
            var dto = Parse(new ResponseReader(HttpData, HttpCharset).Json);
            if (dto.Status == ViberErrorCode.Success)
                return true;
            FaultDto = new FaultDto((int)dto.Status) { Message = dto.StatusMessage };
            return false;
        }

        public void InitJsonOnError(Exception e)
        {
            FaultDto = new FaultDto(e);
        }
    }
}
