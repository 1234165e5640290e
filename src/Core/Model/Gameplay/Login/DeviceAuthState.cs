/*
 * Device auth state that can be serialized. It keeps one ClusterBlock per cluster id, each holding
 * guest and non-guest users and cluster connection data, plus the current cluster and transparent
 * data.
 */
using Assets.Core.Model.Common.Settings;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
	public class ClusterBlock
	{
		[JsonAttribute("g")]
		public DeviceUser Guest;
		[JsonAttribute("n")]
		public DeviceUser NonGuest;
		[JsonAttribute("h")]
		public string ClusterHash;
		[JsonAttribute("c")]
		public GameCluster Cluster;
		[JsonAttribute("t")]
		public string TransparentData;

		public DeviceUser GetUserByPriority()
		{
			// The non-guest user wins when both are set; the result is null only when neither
			// exists.
			return NonGuest ?? Guest;
		}
	}

	public class DeviceAuthState
	{
		[JsonAttribute("u")]
		public Dictionary<int, ClusterBlock> ClusterIdToBlock;
		[JsonAttribute("c")]
		public int? CurrentClusterId;
		[JsonAttribute("t")]
		public string TransparentData;

		public DeviceAuthState()
		{
			ClusterIdToBlock = new Dictionary<int, ClusterBlock>();
		}
	}
}
