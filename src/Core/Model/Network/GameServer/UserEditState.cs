/*
 * Serializable edit lock levels: Unblocked 0, ClickersBlocked 1 and Blocked 2.
 */
using System;

namespace Assets.Core.Model.Network.GameServer
{
	[Serializable]
	public enum UserEditState {
		Unblocked,
		ClickersBlocked,
		Blocked
	}
}
