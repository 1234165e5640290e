/*
 * Turns a raw auth-server HTTP reply into either a parsed DTO or a FaultDto. InitJsonOnOk decodes
 * the body and treats a leading "e" as a fault marker; otherwise it stores the text and lets the
 * typed subclass parse it through OnJsonOk. InitJsonOnError builds the fault from a transport
 * exception.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.HttpServer;
using Assets.Core.Model.Network.HttpServer.Utils;
using Json;

namespace Assets.Core.Model.Network.AuthServer
{
	public class AuthResponse<TDto> : AuthResponse
	{
		public TDto Dto { get; private set; }

		protected override void OnJsonOk ()
		{
			Dto = this.ParseJson<TDto>();
		}

		/// <summary>
		/// Also stores the result in Dto, so a call that asks for a derived DTO type still fills
		/// the base property.
		/// </summary>
		protected T ParseJson<T> () where T : TDto
		{
			try
			{
				var result = JsonMain.FromJsonStr<T>(Json);
				Dto = result;
				return result;
			}
			catch (Exception e)
			{
				string body = null;
				if (Json != null)
					body = Json.Length < 64 ? Json : Json.Substring(0, 64) + "...";
				
				var warnText = string.Format("Failed to parse Response JSON to {0}: {1}", typeof(T).FullName, body);
				Log.Warn(warnText, e);

				var exception = new Exception(string.Format("Failed to parse Response JSON to {0}", typeof(T).FullName), e);
				throw exception;
			}
		}
	}

	public class AuthResponse : HttpResponse
	{
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public string Json { get; private set; }
		public FaultDto FaultDto { get; private set; }

		protected virtual void OnJsonOk ()
		{
			
		}

		protected virtual void OnJsonError ()
		{
			
		}
		
		public bool InitJsonOnOk ()
		{
			var contentStream = HttpData;
			if (contentStream == null)
			{
				throw new Exception("Response JSON is null");
			}
			
			var reader = new ResponseReader(contentStream, HttpCharset);
			
			// Example: the body e{"c":5} leaves Json as {"c":5}, which is parsed into FaultDto;
			// the method returns false and OnJsonOk is never called.
			var isError = reader.Json.StartsWith("e");
			if (isError)
			{
				Json = reader.Json.Substring(1);
				FaultDto = JsonMain.FromJsonStr<FaultDto>(Json);
				return false;
			}
			
			Json = reader.Json;
			
			OnJsonOk();
			return true;
		}

		public void InitJsonOnError (Exception e)
		{
			FaultDto = new FaultDto(e);
			OnJsonError();
		}
	}
}
