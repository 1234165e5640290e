/*
 * Turns a raw HTTP response body into JSON text and, in the generic subclass, a typed DTO.
 * InitJsonOnOk decodes HttpData with the response charset through ResponseReader, stores the
 * result in Json, then calls the OnJsonOk hook. The generic class overrides that hook to parse
 * Json into TDto. A parse failure is logged with at most the first 64 characters of the JSON and
 * rethrown as a JsonException that keeps the original error as its inner exception.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;
using Json.Core;

namespace Assets.Core.Model.Common.CrossPromotion
{
    public class CrossPromoResponse<TDto>:CrossPromoResponse
    {
        public CrossPromoResponse()
        {
        }

        public TDto Dto { get; private set; }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        protected T ParseJson<T>() where T : TDto
        {
            try
            {
                var dto = JsonMain.FromJsonStr<T>(Json, false);
                Dto = dto;
                return dto;
            }
            catch (Exception e)
            {
                string failedJsonToLog = null;

                if (Json != null)
                    failedJsonToLog = Json.Length < 64 ? Json : Json.Substring(0, 64) + "...";

                var logMessage = string.Format("Failed to parse Response JSON to {0}: {1}",
                    typeof(T).FullName, failedJsonToLog);
                Log.Warn(logMessage, e);

                var jsonExceptionMessage = string.Format("Failed to parse Response JSON to {0}",
                    typeof(T).FullName);
                throw new JsonException(jsonExceptionMessage, e);
            }
        }
    }

    public abstract class CrossPromoResponse:HttpResponse
    {
        protected CrossPromoResponse()
        {
        }
        
        /// <summary>
        /// Hides the inherited Log with a logger named after CrossPromoResponse.
        /// </summary>
        protected new static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Json { get; private set; }

        public bool InitJsonOnOk()
        {
            var data = HttpData;
            // With no body, Json stays unset and OnJsonOk is not called.
            if (data == null) return false;

            var reader = new ResponseReader(data, HttpCharset);

            Json = reader.Json;
            OnJsonOk();

            return true;
        }
        
        protected virtual void OnJsonOk()
        {
        }
    }
}
