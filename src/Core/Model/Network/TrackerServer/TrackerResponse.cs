using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;

namespace Assets.Core.Model.Network.TrackerServer
{
    public class TrackerResponse<TDto> : HttpResponse
    {
        public TDto Dto { get; private set; }

        /// <summary>
        /// Returns false when no body came.
        /// </summary>
        public bool InitJsonOnOk()
        {
            if (HttpData == null)
                return false;
            Dto = JsonMain.FromJsonStr<TDto>(new ResponseReader(HttpData, HttpCharset).Json);
            return true;
        }
    }
}
