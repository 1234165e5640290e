/*
 * JSON shape of auth-server replies: a list of device auth actions, an optional failure with a
 * code and a message, and, in the generic subclass, a typed result under "o".
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Network.AuthServer.Dto
{
	public class AuthResponseDto
	{
		[JsonAttribute("a")]
		public List<DeviceAuthAction> Actions;
		
		[JsonAttribute("f")]
		public FailAuthExtResultDto Fail;
	}

	public class FailAuthExtResultDto
	{
		[JsonAttribute("c")]
		public int Code;

		[JsonAttribute("m")]
		public string Message;
	}

	public class AuthResponseDto<T> : AuthResponseDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
