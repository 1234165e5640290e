/*
 * Wire shapes of device authentication actions, serialized by the Json library under short keys.
 * An action has a Type plus a parameter object for each kind of action: replacing a cluster block,
 * connection data or transparent state data; setting the current cluster; asking the user a
 * question; sending data to the server; or calling a game server method. Question options can hold
 * their own nested action lists, so actions can form a tree.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
	public class DeviceAuthAction
	{
		[JsonAttribute("t")]
		public DeviceAuthActionType Type;
		[JsonAttribute("r")]
		public ReplaceClusterBlockParams ReplaceClusterBlockParams;
		[JsonAttribute("n")]
		public ReplaceConnectionDataParams ReplaceConnectionDataParams;
		[JsonAttribute("e")]
		public ReplaceStateTransparendDataParams ReplaceStateTransparendDataParams;
		[JsonAttribute("c")]
		public SetClusterParams SetClusterParams;
		[JsonAttribute("q")]
		public AskQuestionParams AskQuestionParams;
		[JsonAttribute("s")]
		public SendToServerParams SendToServerParams;
		[JsonAttribute("l")]
		public CallGameServerMethodParams CallGameServerMethodParams;
	}

	public class CallGameServerMethodParams
	{
		[JsonAttribute("m")]
		public string Method;
		[JsonAttribute("d")]
		public string Data;
	}

	/// <summary>
	/// A question with an Id, optional account-selection or text content, and the list of options
	/// to choose from.
	/// </summary>
	public class AskQuestionParams
	{
		[JsonAttribute("i")]
		public int Id;
		[JsonAttribute("a")]
		public AskQuestionSelectAccount SelectAccountData;
		[JsonAttribute("t")]
		public AskQuestionText TextData;
		[JsonAttribute("o")]
		public List<QuestionOption> Options;
	}

	public class AskQuestionSelectAccount
	{
		[JsonAttribute("c")]
		public int ClusterId;
		[JsonAttribute("d")]
		public LocalizedText Description;
		[JsonAttribute("t")]
		public LocalizedText Title;
	}

	public class AskQuestionText
	{
		[JsonAttribute("t")]
		public LocalizedText Text;
	}

	public class QuestionOption
	{
		[JsonAttribute("i")]
		public int OptionId;
		[JsonAttribute("r")]
		public bool SendResult;
		[JsonAttribute("p")]
		public string TransparentData;
		/// <summary>
		/// These nested actions make QuestionOption recursive through DeviceAuthAction.
		/// </summary>
		[JsonAttribute("a")]
		public List<DeviceAuthAction> Actions;
		[JsonAttribute("d")]
		public QuestionOptionSelectAccount SelectAccountData;
		[JsonAttribute("t")]
		public QuesionOptionText TextData;
	}

	/// <summary>
	/// Option content for picking an account: an existing UserId, or flags for a new, global,
	/// Facebook or Viber account, plus display text.
	/// </summary>
	public class QuestionOptionSelectAccount
	{
		[JsonAttribute("n")]
		public bool CreateNew;
		[JsonAttribute("u")]
		public long UserId;
		[JsonAttribute("g")]
		public bool GlobalAccount;
		[JsonAttribute("f")]
		public bool FacebookAccount;
		[JsonAttribute("v")]
		public bool ViberAccount;
		[JsonAttribute("p")]
		public LocalizedText Text;
	}

	public class QuesionOptionText
	{
		[JsonAttribute("t")]
		public LocalizedText Text;
	}

	public class ReplaceClusterBlockParams
	{
		[JsonAttribute("c")]
		public int ClusterId;
		[JsonAttribute("u")]
		public ClusterBlock ClusterBlock;
	}

	public class ReplaceConnectionDataParams
	{
		[JsonAttribute("h")]
		public string ClusterHash;
		[JsonAttribute("d")]
		public GameCluster Cluster;
	}

	public class ReplaceStateTransparendDataParams
	{
		[JsonAttribute("t")]
		public string TransparentData;
	}

	public class SetClusterParams
	{
		/// <summary>
		/// Nullable, matching the nullable CurrentClusterId in DeviceAuthState.
		/// </summary>
		[JsonAttribute("c")]
		public int? ClusterId;
	}

	public class SendToServerParams {
        [JsonAttribute("d")]
        public string Data;
    }
}
