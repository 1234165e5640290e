using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Network.HttpServer;
using Json;

namespace Assets.Core.Model.Network.ViberServer
{
    /// <summary>
    /// A POST of the Dto as JSON to the method's address under the Viber apps API.
    /// </summary>
    public class ViberRequest<TDto> : HttpRequest
    {
        private bool _built;

        public ViberRequest(string method, TDto dto)
        {
            Url = BuildSettings.ViberApiUrl + "/" + method;
            HttpMethod = "POST";
            Tag = "Viber." + method;
            Dto = dto;
        }

        public TDto Dto { get; private set; }

        protected override void OnPreBuildWebRequest()
        {
            if (_built)
                return;
            SetHttpBody(JsonMain.ToJsonStr(Dto));
            _built = true;
        }
    }
}
