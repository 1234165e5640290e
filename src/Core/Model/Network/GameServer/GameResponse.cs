using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;
using Json.Core;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Typed response. Dto is parsed from the JSON on success or set directly from the cache.
    /// </summary>
    public class GameResponse<TDto> : GameResponse
    {
        public TDto Dto { get; private set; }

        public void InitFromCache(TDto dto)
        {
            Dto = dto;
        }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        protected T ParseJson<T>() where T : TDto
        {
            try
            {
                T dto = JsonMain.FromJsonStr<T>(Json);
                Dto = dto;
                return dto;
            }
            catch (Exception e)
            {
                string cutJson = null;
                if (Json != null)
                    cutJson = (Json.Length < 64) ? Json : Json.Substring(0, 64) + "...";

                string logText = String.Format("Failed to parse Response JSON to {0}: {1}", typeof(T).FullName, cutJson);
                Log.Warn(logText, e);

                string exText = String.Format("Failed to parse Response JSON to {0}", typeof(T).FullName);
                throw new JsonException(exText, e);
            }
        }
    }


    public class GameResponse : HttpResponse
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public string Json { get; private set; }

        public FaultDto FaultDto { get; private set; }

        protected virtual void OnJsonOk()
        {
        }

        protected virtual void OnJsonError(GameRequest request)
        {
        }



        public bool InitJsonOnOk(GameRequest request)
        {
            MemoryStream data = HttpData;
            if (data == null)
                throw new Exception("Response JSON is null");

            ResponseReader responseReader = new ResponseReader(data, HttpCharset);

            string responseJson = responseReader.Json;
            // Fault replies start with "e" and the rest is FaultDto JSON; their signature is not
            // checked.
            if (responseJson.StartsWith("e"))
            {
                Json = responseJson.Substring(1);
                FaultDto = JsonMain.FromJsonStr<FaultDto>(Json);
                // NoResponseInCache is raised as a ClientLogicException, a type that BaseGameCmd
                // does not count toward the relogin threshold.
                if (FaultDto.ErrorCode == ErrorCode.NoResponseInCache)
                    throw new ClientLogicException(ErrorCode.NoResponseInCache, FaultDto.Message);
                OnJsonError(request);
                return false;
            }

            bool correctSignature;
            if (request.SignatureVerificationOnResponseDisabled)
                correctSignature = true;
            else
                correctSignature = responseReader.IsValid("RESPONSE_SIGNATURE_KEY_PLACEHOLDER", request.SignatureSeed);
            if (!correctSignature)
                throw new ClientLogicException("Invalid response signature");
            
            // Json is set only after the signature check passes.
            Json = responseJson;

            OnJsonOk();
            return true;
        }



        /// <summary>
        /// Builds a fault from a transport exception, together with a log record of the request and
        /// its actions.
        /// </summary>
        public void InitJsonOnError(GameRequest request, List<CommandAction> actions, Exception e)
        {
            LogCommandResult dto = new LogCommandResult(request, this, actions, e);
            FaultDto = new FaultDto(dto, e);
            OnJsonError(request);
        }
    }
}
