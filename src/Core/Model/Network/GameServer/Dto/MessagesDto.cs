/*
 * Message-related request fields: the known user revision plus id lists of messages and
 * conversations to remove or mark as read. The generic subclass adds a payload under "o".
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class MessagesDto
	{
		[JsonAttribute("r")]
		public long KnownUserRevision;
		
		[JsonAttribute("z")]
		public List<long> MessagesRemoveIds;
		
		[JsonAttribute("m")]
		public List<long> MessagesMarkAsReadIds;
		
		[JsonAttribute("cr")]
		public List<long> ConversationsRemoveIds;
		
		[JsonAttribute("mr")]
		public List<long> ConversationsMarkAsReadIds;
	}
	
	public class MessagesDto<T> : MessagesDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
