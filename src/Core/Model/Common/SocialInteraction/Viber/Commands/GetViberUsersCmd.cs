/*
 * Builds the player's list of Viber contacts and links them to game accounts through two chained
 * requests. RealViberUsersCmd first fetches the address book, and each contact becomes a ViberNote
 * in _notes. For contacts flagged Has, RealMappingCmd then asks the auth server which cluster
 * social ids belong to each Viber id and writes them onto the notes. The shown paths end in OnOk,
 * which stores the notes and applies invitation data, or in OnError. They can also hand off to
 * LoadNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.AuthServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	using Network.ViberServer;
	using Dependencies.Build;

	public class GetViberUsersCmd : BaseGetUsersCmd
	{
		/// <summary>
		/// Filled by Execute, enriched in LoadMapping, and passed to Notes.Update in OnOk.
		/// </summary>
		private readonly List<ViberNote> _notes;

		public GetViberUsersCmd()
			: base("GetViberUsers")
		{
			_notes = new List<ViberNote>();
		}

		public override void Execute()
		{
			Notifier.OnStarting();
			Notifier.OnRequestStart();

			var cmd = new RealViberUsersCmd();
			cmd.IfOk((contactsCmd) =>
			{
				var resultDictionary = contactsCmd.Response.Dto.Contacts;
				foreach (var item in resultDictionary)
				{
					_notes.Add(new ViberNote(item.Key, item.Value));
				}

				// Only contacts flagged Has are mapped. For example, three contacts with one
				// flagged yield one id. Zero flagged skips the mapping request and finishes at
				// once.
				string[] ids = _notes.Where(n => n.Has).Select(n => n.Id).ToArray();
				if (ids.Length == 0)
				{
					OnOk();
				}
				else
				{
					LoadMapping(ids);
				}

			}).IfError((contactsCmd) =>
			{
				// A Viber failure has no FaultDto of its own, so one is built from the reply's
				// Status.
				var faultDto = new FaultDto { Message = string.Format("Viber Error: {0}", contactsCmd.Response.Dto.Status) };
				OnError(faultDto);
			}
			);

			cmd.Execute();
		}

		private void LoadMapping(string[] viberIds)
		{
			var cmd = new RealMappingCmd(viberIds);
			cmd.IfOk((mappingCmd) =>
			{
				// The callback's parameter is typed as the base command, so it is cast back to
				// reach the typed response.
				var resp = (RealMappingCmd)mappingCmd;
				Dictionary<string, List<ClusterUserId>> result = resp.Response.Dto.ViberIdToSocialIds;
				// With no mapping returned, the notes are still stored, just without social ids.
				if (result == null)
				{
					OnOk();
					return;
				}

				foreach (var note in _notes)
				{
					List<ClusterUserId> ids;
					if (!result.TryGetValue(note.Id, out ids))
					{
						continue;
					}

					// Keys each note's ids by cluster number. ToDictionary throws if one Viber id
					// lists the same cluster twice.
					note.SocialIds = ids.ToDictionary(c => c.Cluster, c => AuthManager.CreateSocialId(c.SocialId));
				}

				// Notes whose SocialId is null are left out.
				var uids = _notes.Select(n => n.SocialId).Where(id => id != null).ToArray();
				// When LoadNotes returns true, this callback returns without calling OnOk.
				if (LoadNotes(uids))
				{
					return;
				}

				OnOk();
			}).IfError(mappingCmd =>
			{
				OnError(mappingCmd.Response.FaultDto);
			});
			cmd.Execute();
		}

		protected override void OnOk()
		{
			// The notes are updated first so that the invitation data is applied to the fresh
			// list.
			AppModel.Social.Viber.Notes.Update(_notes);
			AppModel.Social.Viber.Notes.UpdateInvitationData(AppModel.Social.Viber.InvitationsData);
			Notifier.OnOk();
			Notifier.OnFinished();
		}

		protected override void OnError(FaultDto faultDto)
		{
			// Kept on the command so callers can read why it failed.
			FaultDto = faultDto;
			Notifier.OnError();
			Notifier.OnFinished();
		}

		#region Contacts
		private class ViberInput
		{
			[JsonAttribute("token")]
			public string Token;
		}

		private class ViberOutput : ViberDto
		{
			[JsonAttribute("AppAddressBook")]
			public Dictionary<string, ViberContactData> Contacts;
		}

		/// <summary>
		/// Reads the token from AppModel at construction, not at execution.
		/// </summary>
		private class RealViberUsersCmd : ViberCmd<ViberInput, ViberOutput>
		{
			public RealViberUsersCmd()
			{
				Init("get_contacts", new ViberInput
				{
					Token = AppModel.Social.Viber.AcessToken
				});
			}

			protected override void OnOk(ViberOutput result)
			{
			}
		}

		#endregion

		#region Mapping

		private class AuthInput
		{
			[JsonAttribute("a")]
			public int AppId;
			[JsonAttribute("v")]
			public string[] ViberIds;
		}

		private class AuthOutput
		{
			/// <summary>
			/// Словарь по viber_id пользователя - id кластеров и social_id соответствующей учетки.
			/// </summary>
			[JsonAttribute("v")]
			public Dictionary<string, List<ClusterUserId>> ViberIdToSocialIds;
		}

		private class ClusterUserId
		{
			[JsonAttribute("i")]
			public long SocialId;
			[JsonAttribute("c")]
			public int Cluster;
		}

		private class RealMappingCmd : AuthCmd<AuthInput, AuthOutput>
		{
			public RealMappingCmd(string[] viberIds)
			{
				Init("GetClustersSocialIdsForViberIds", new AuthInput
				{
					AppId = BuildSettings.ApplicationId,
					ViberIds = viberIds
				});
			}

			protected override void OnOk()
			{
			}
		}

		#endregion
	}
}
