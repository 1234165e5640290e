/*
 * Holds the main scene's context and routes navigation to it. Callers that need the context early
 * queue a callback through TryGetContext; SetMainSceneContext stores the context and runs that
 * queue once, and Reset, fired when the app model stops, drops both. The map and sector openers
 * read Context directly, so SetMainSceneContext must have run before they are called.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Core.Model.Gameplay.Locations;

namespace Assets.Mobile.ViewModel.Base.Managers
{
	public class MainSceneManager : ISubscribable
	{
		/// <summary>
		/// Multicast queue of callbacks waiting for the context; adding the same delegate twice
		/// queues it twice.
		/// </summary>
		private Action _waitingForContext;
		private MainSceneContext _context;

		void ISubscribable.Subscribe()
		{
			FormManagerExtensions.Init();
			StaticEvent.SubscribeSync<GlobalEventAppModelStop>("MainSceneManager.Reset", e => Reset());
		}

		public MainSceneContext Context
		{
			get { return _context; }
		}

		public bool IsInitialized
		{
			get { return _context != null; }
		}

		public MainSceneContext TryGetContext(Action onLoaded = null)
		{
			if (_context != null)
				return _context;

			// A callback is queued only while the context is missing; when the context already
			// exists the callback is not run, and the caller uses the returned value instead.
			if (onLoaded != null)
				_waitingForContext += onLoaded;

			return null;
		}

		public void SetMainSceneContext(MainSceneContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			// Assigned before the queue runs, so callbacks that call TryGetContext get the new
			// context instead of queueing again.
			_context = context;

			if (_waitingForContext != null)
				_waitingForContext();

			// Cleared after running, so each queued callback fires once per context.
			_waitingForContext = null;
		}

		public void OpenSector()
		{
			AppViewModel<TransitionModifiersManager>.Impl.RunWithTransitionModifiers(Context.OpenSector);
		}

		public void OpenMap(MapPosStruct pos, int mapMode = 0)
		{
			// Refreshes owned locations before the map is shown; does nothing when the app model
			// is inactive.
			CallLocationCmd();
			Context.GlobalMap.GlobalMapMode.Set(mapMode);
			Context.GlobalMap.SetPosition(pos);

			if (Context.SectorActive)
			{
				AppViewModel<TransitionModifiersManager>.Impl.RunWithTransitionModifiers(Context.OpenMap);
			}
			else
			{
				Context.OpenMap();
			}
		}

		public void OpenMap()
		{
			// Stays null when the app model is inactive; otherwise the current user's own note
			// gives the position.
			MapPos pos = null;
			if (AppModel.IsActive)
				pos = AppModel.UserNotes[AppModel.UserId].MapPos;

			OpenMap(pos);
		}

		public void OpenMap(MapPos pos, int mapMode = 0)
		{
			// Returns without opening the map when this check fails.
			if (!GlobalMapSectorsHelper.CheckIsMapAllowedWithPoup())
				return;

			OpenMap(new MapPosStruct(pos), mapMode);
		}

		public void OpenMapWithTeleport()
		{
			OpenMap();
			Context.GlobalMap.ShowTeleport();
		}

		public void OpenMap(BaseGlobalMapContext.AllianceCityStates state)
		{
			OpenMap();
			Context.GlobalMap.EnableMode(state);
			AppViewModel.Forms.Close();
		}

		public void OpenMap(UserNote note)
		{
			// Opens at the cached note position first; the reply below moves the map only if the
			// server's position differs or the cached one was null.
			OpenMap(note.MapPos);

			var cmd = new UserGetNotesCmd(new[] { note.Id }, true);
			cmd.IfOk(delegate(IGameCmd c)
			{
				UserGetNotesCmd cnd = (UserGetNotesCmd) c;
				var result = cnd.Response.Dto;
				if (result != null && result.Notes != null)
				{
					var noteLoaded = result.Notes.Find(n => n.Id == note.Id);
					if (noteLoaded == null)
						return;

					if (noteLoaded.MapPos != null)
					{
						if (note.MapPos == null || !note.MapPos.Equals(noteLoaded.MapPos))
							Context.GlobalMap.CurrentPosition.Set(new MapPosStruct(noteLoaded.MapPos));
					}
				}
			}).Execute();
		}

		public void OpenBattle(long messageId, Action onCloseAction)
		{
			BattleContext.MessageId = messageId;
			BattleContext.OnCloseAction = onCloseAction;
			AppViewModel.SwitchToScene(SceneId.BattleGround, null);
		}

		public void HideAllianceCityPlaces()
		{
			Context.GlobalMap.HideAllianceCityPlaces(true);
		}

		public void Reset()
		{
			_context = null;
			_waitingForContext = null;
		}

		#region Private methods

		private void CallLocationCmd()
		{
			if (!AppModel.IsActive)
				return;

			List<long> occupatedLocationIds;
			using (var user = AppModel.ReadUser())
			{
				occupatedLocationIds = user.Units.FindOccupatedLocationIds();
			}

			new GetOwnLocationsCmd(occupatedLocationIds).Execute();
		}

		#endregion
	}
}
