/*
 * Sends one device auth action to the auth server as "ProcessAction" and appends any follow-up
 * actions from the response to the shared AuthActionsChain.
 */
using Assets.Core.Model.Network.AuthServer.Dto;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class ProcessActionCmd : BaseAuthExtCmd<ProcessActionCmd.Input, ProcessActionCmd.Output>
	{
		public class Input
		{
			[JsonAttribute("a")]
			public DeviceAuthAction Action;
		}

		public class Output
		{
			[JsonAttribute("s")]
			public SequenceAction SequenceAction;
		}

		private readonly AuthActionsChain _chain;

		public ProcessActionCmd(DeviceAuthAction action, AuthActionsChain chain)
			: base("ProcessAction", true)
		{
			_chain = chain;

			var input = new Input();
			input.Action = action;
			Init(input);
		}
		
		protected override bool ProcessResponse(AuthResponseDto dto)
		{
			// A missing or empty action list leaves the chain untouched; the response counts as
			// handled either way.
			if (dto.Actions == null || dto.Actions.Count == 0)
				return true;

			_chain.Extend(dto.Actions);
			return true;
		}
	}
}
