/*
 * Promo response types that read the HTTP body as JSON text and optionally parse it into a DTO.
 * InitJsonOnOk returns false when there is no body; otherwise it reads the text using the response
 * charset, stores it in Json and calls the OnJsonOk hook, which the generic type uses to fill Dto.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;
using Json.Core;

namespace Assets.Core.Model.Network.PromoServer
{
    public class PromoResponse<TDto> : PromoResponse
    {
        public TDto Dto { get; private set; }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        /// <summary>
        /// On failure the warning log shows only the first 64 characters of the JSON plus "..." (a
        /// 100-character body is cut to 64), and the error is thrown again as a JsonException
        /// wrapping the cause.
        /// </summary>
        protected T ParseJson<T>() where T : TDto
        {
            T result;
            try
            {
                var dto = JsonMain.FromJsonStr<T>(Json, false);
                Dto = dto;
                result = dto;
            }
            catch (System.Exception e)
            {
                string cutJson = null;
                if (Json != null)
                    cutJson = Json.Length < 64 ? Json : Json.Substring(0, 64) + "...";
                var logMsg = string.Format("Failed to parse Response JSON to {0}: {1}", typeof(T).FullName, cutJson);
                Log.Warn(logMsg, e);

                var exMsg = string.Format("Failed to parse Response JSON to {0}", typeof(T).FullName);
                throw new JsonException(exMsg, e);
            }
            return result;
        }
    }

    public abstract class PromoResponse : HttpResponse
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Json { get; private set; }

        public bool InitJsonOnOk()
        {
            var httpData = HttpData;
            if (httpData == null)
                return false;
            var reader = new ResponseReader(httpData, HttpCharset);
            Json = reader.Json;
            OnJsonOk();
            return true;
        }

        protected virtual void OnJsonOk()
        {
        }
    }
}
