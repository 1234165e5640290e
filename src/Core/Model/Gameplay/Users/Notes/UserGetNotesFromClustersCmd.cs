/*
 * Fetches user notes for social ids grouped by cluster, sending one UserGetNotesCmd for each
 * cluster that has ids and collecting the results into an Output keyed by cluster id. The
 * sub-commands share the output, the _commands list and the first fault, all guarded by
 * _syncObject. Each sub-command's finish callback removes it from _commands, and whichever one
 * empties the list reports the overall result. Empty input reports success at once, and a missing
 * cluster list reports an error, both without sending any request.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Gameplay.Users.Notes
{
	public class UserGetNotesFromClustersCmd : WrapperCmd<UserGetNotesFromClustersCmd.Output>
	{
		private readonly object _syncObject = new object();
		private readonly Dictionary<int, List<string>> _clusterToUsersSocialIds;
		private List<IHttpCmd> _commands;
		private bool _allowErrorPopup = true;

		public UserGetNotesFromClustersCmd(Dictionary<int, List<string>> clusterToUsersSocialIds) : base("UserGetNotesFromClusters")
		{
			_clusterToUsersSocialIds = clusterToUsersSocialIds;
		}

		/// <summary>
		/// Has effect only if called before Execute, because the flag is copied onto each
		/// sub-command as it is built.
		/// </summary>
		public WrapperCmd<Output> DisableErrorPopup()
		{
			_allowErrorPopup = false;
			return this;
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (IsEmpty(_clusterToUsersSocialIds))
			{
				Notifier.OnOk();
				Notifier.OnFinished();
				return;
			}

			var output = new Output();
			_commands = new List<IHttpCmd>();
			var clusters = AppModel.Auth.GetClusters();
			if (clusters == null)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			Notifier.OnRequestStart();
			var targetClusterId = AppModel.Auth.GetCurrentClusterId();
			foreach (var cluster in clusters)
			{
				var currentCluster = cluster;
				// Only the cluster whose id equals the current cluster id is marked as the target;
				// when there is no current id, none is.
				bool isTargetCluster = targetClusterId != null && targetClusterId.Value == cluster.Id;
				List<string> socialIds;
				// Clusters missing from the map leave socialIds null and are skipped; map keys
				// that match no cluster are ignored.
				_clusterToUsersSocialIds.TryGetValue(cluster.Id, out socialIds);
				if (socialIds == null || socialIds.Count == 0)
				{
					continue;
				}

				var command = new UserGetNotesCmd(socialIds, isTargetCluster);
				if (!_allowErrorPopup)
				{
					command.DisableErrorPopup();
				}

				void OnError(IGameCmd cmd)
				{
					lock (_syncObject)
					{
						// Only the first fault is kept; faults from later failing clusters are
						// dropped, but any fault turns the overall result into an error.
						if (FaultDto == null)
						{
							FaultDto = cmd.Response.FaultDto;
						}
					}
				}

				void OnFinished(IGameCmd cmd)
				{
					lock (_syncObject)
					{
						_commands.Remove(cmd);
						if (_commands.Count > 0)
						{
							return;
						}
					}

					// Runs outside the lock and only for the sub-command that empties the list, so
					// the overall finish is reported once.
					FinishCommand(output);
				}

				command.SetCluster(cluster)
					.IfOk(cmd =>
					{
						var commandOutput = command.Response.Dto;
						if (commandOutput == null || commandOutput.Notes == null)
						{
							return;
						}

						lock (_syncObject)
						{
							output.UserNotes.Add(currentCluster.Id, commandOutput.Notes);
						}
					})
					.IfError(OnError)
					.IfFinished(OnFinished);
				_commands.Add(command);
			}

			// Reached when no cluster had ids in the map, for example {7: ["a"]} when the only
			// cluster id is 3; the result is then an empty Output.
			if (_commands.Count == 0)
			{
				FinishCommand(output);
				return;
			}

			// Execution starts only after every command is in _commands, so a sub-command that
			// finishes at once cannot find the list empty and finish the whole command early.
			foreach (var command in _commands)
			{
				command.Execute();
			}
		}

		private void FinishCommand(Output output)
		{
			ResultDto = output;
			if (FaultDto == null)
			{
				Notifier.OnOk();
			}
			else
			{
				Notifier.OnError();
			}

			Notifier.OnFinished();
		}

		/// <summary>
		/// Counts as empty when the map is null, has no keys, or holds only null or empty lists;
		/// for example, {5: []} is empty.
		/// </summary>
		private static bool IsEmpty(Dictionary<int, List<string>> clusterToUserSocialIds)
		{
			if (clusterToUserSocialIds == null || clusterToUserSocialIds.Count == 0)
			{
				return true;
			}

			return clusterToUserSocialIds.Values.All(ids => ids == null || ids.Count == 0);
		}

		public class Output
		{
			public readonly Dictionary<int, List<UserNote>> UserNotes = new Dictionary<int, List<UserNote>>();
		}
	}
}
