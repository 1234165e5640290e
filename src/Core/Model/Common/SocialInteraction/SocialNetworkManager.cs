/*
 * Wraps the Game Center and Google Play Games plugins in per-service managers and groups them with
 * the Facebook, Weibo and Viber managers in SocialManager. SocialManager.ReportRaitings drops
 * batches whose scores are all zero. It then hands the board-keyed scores, on the main thread, to
 * both leaderboard managers, which turn Boadrs values into board ids from BuildSettings. Both
 * managers skip reports while unauthenticated. Each also keeps a locked cache of the last
 * achievement progress sent, so unchanged values are not reported again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Social.GameCenter;
using Assets.Core.Dependencies.Social.GooglePlayGames;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Common.Events;

namespace Assets.Core.Model.Common.SocialInteraction
{
	public class GameCenterManager
	{
		public const int AppearanceLevel = 3;
		
		/// <summary>
		/// Local settings key under which IsAvaliable is stored as 1 or 0; the setter saves
		/// immediately.
		/// </summary>
		private const string AvaliableFlagKey = "GameCenterManager_AvaliableFlagKey";

		/// <summary>
		/// Last progress per achievement key sent to Game Center; it is read and written only under
		/// a lock on itself.
		/// </summary>
		private readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();

		/// <summary>
		/// Written only by the Login callback; volatile so readers see the latest value without a
		/// lock.
		/// </summary>
		private volatile bool _isAuthenticated;

		private readonly Dictionary<int, string> _boardIds;

		public GameCenterManager()
		{
			// ReportScore indexes this map by score key, so a key outside these five Boadrs values
			// throws KeyNotFoundException.
			_boardIds = new Dictionary<int, string>
			{
				{ (int)SocialManager.Boadrs.Attack, BuildSettings.GameCenterBoardsAttack },
				{ (int)SocialManager.Boadrs.Defence, BuildSettings.GameCenterBoardsDefence },
				{ (int)SocialManager.Boadrs.Robbery, BuildSettings.GameCenterBoardsRobbery },
				{ (int)SocialManager.Boadrs.RaidLocation, BuildSettings.GameCenterBoardsRaidLocation },
				{ (int)SocialManager.Boadrs.Experience, BuildSettings.GameCenterBoardsExperience },
			};
		}
		
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod(). DeclaringType);

		public bool IsAuthenticated { get { return _isAuthenticated; } }

		public bool IsAvaliable 
		{
			get { return AppModel.Settings.Local.GetInt(AvaliableFlagKey) > 0; }
			set
			{
				AppModel.Settings.Local.SetInt(AvaliableFlagKey, value ? 1 : 0);
				AppModel.Settings.Local.Save();
			}
		}

		public void Login()
		{
			// The result only sets IsAuthenticated and logs; no caller is notified, and failure
			// leaves reporting disabled.
			GameCenterPlugin.Login(success => {
				if(success)
				{
					_isAuthenticated = true;
					Log.InfoFormat("GameCenter auth success: [UserId={0}] [Name={1}]", GameCenterPlugin.GetUserId(), GameCenterPlugin.GetUserName());
				}
				else
				{
					_isAuthenticated = false;
					Log.Warn("GameCenter auth failed!");
				}
			});
		}
		
		public void ReportScore(Dictionary<int, long> scores)
		{
			if(!IsAuthenticated)
				return;
			
			// For example, {Attack: 120} becomes {GameCenterBoardsAttack id: 120}. All boards go
			// in one plugin call, so the failure log cannot say which board failed.
			var recordsByBoard = scores.ToDictionary(pair => _boardIds[pair.Key], pair => pair.Value);
			GameCenterPlugin.ReportScore(recordsByBoard, success =>
			{
				if(!success)
					Log.WarnFormat("GameCenter: Some raiting reporting failed");
			});
		}
		
		public void ReportAchievement(Dictionary<string, int> achievementsProgress)
		{
			if(!IsAuthenticated)
				return;

			if(achievementsProgress == null || achievementsProgress.Count == 0)
				return;

			// Removes input entries whose progress equals the cached value, then caches the rest.
			// This mutates the caller's dictionary; it is legal because the loop enumerates the
			// cache, not the argument. For example, cache {A:50} and input {A:50, B:10} leave
			// input {B:10} and cache {A:50, B:10}.
			lock(_achievementsCache)
			{
				foreach(var pair in _achievementsCache)
				{
					int progress;
					if(achievementsProgress.TryGetValue(pair.Key, out progress) && progress == pair.Value)
						achievementsProgress.Remove(pair.Key);
				}

				foreach(var pair in achievementsProgress)
					_achievementsCache[pair.Key] = pair.Value;
			}

			if(achievementsProgress.Count == 0)
				return;

			AppModel.MainThread.DispatchOrEnqueue("SocialManager_GameCenterManager_ReportAchievement", () =>
			{
				foreach(var pair in achievementsProgress)
					Log.InfoFormat("Report GC achievement: [AchievementKey={0}] [Progress={1}]", pair.Key, pair.Value);

				GameCenterPlugin.ReportAchievements(achievementsProgress.Select(pair => new GameCenterPlugin.AchievementProgress
				{
					Key = pair.Key,
					Progress = pair.Value,
					ResultCallback = success => 
					{
						if(!success)
						{
							Log.WarnFormat("Achievement reporting failed: [AchievementKey={0}] [Progress={1}]", pair.Key, pair.Value);
							// Dropping the key on failure stops the next call with the same
							// progress from being filtered out, so that progress is sent again.
							lock(_achievementsCache)
								_achievementsCache.Remove(pair.Key);
						}
					},
				}));
			});
		}
		
		public void ShowAchievements()
		{
			if(!IsAuthenticated)
				return;
			
			AppModel.MainThread.DispatchOrEnqueue("SocialManager_GameCenterManager_ShowAchievement", () =>
			{
				GameCenterPlugin.ShowAchievements();
			});
		}
		
		public void Clear()
		{
			lock(_achievementsCache)
				_achievementsCache.Clear();
		}
	}
	
	public class GooglePlayManager
	{
		private volatile bool _isAuthenticated;

		private readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();

		/// <summary>
		/// Enqueued by the IsAuthenticated setter only when the value actually changes.
		/// </summary>
		public UserEvent OnLoginStatusChaged = new UserEvent("GooglePlayManager.OnLoginStatusChaged");

		private readonly Dictionary<int, string> _boardIds;

		public GooglePlayManager()
		{
			_boardIds = new Dictionary<int, string>
			{
				{ (int)SocialManager.Boadrs.Attack, BuildSettings.GooglePlayBoardsAttack },
				{ (int)SocialManager.Boadrs.Defence, BuildSettings.GooglePlayBoardsDefence },
				{ (int)SocialManager.Boadrs.Robbery, BuildSettings.GooglePlayBoardsRobbery },
				{ (int)SocialManager.Boadrs.RaidLocation, BuildSettings.GooglePlayBoardsRaidLocation },
				{ (int)SocialManager.Boadrs.Experience, BuildSettings.GooglePlayBoardsExperience },
			};
		}
		
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod(). DeclaringType);

		public bool IsSupported { get { return GoogleGamesPlugin.IsActive; } }

		public bool IsAuthenticated { get { return _isAuthenticated; } private set 
			{ 
				if(_isAuthenticated == value)
					return;
				
				_isAuthenticated = value;
				OnLoginStatusChaged.Enqueue();
			} 
		}

		public void Init()
		{
			// Registers InternalLogoutCallback so a logout reported by the plugin also clears the
			// cache and the auth state.
			GoogleGamesPlugin.Init(InternalLogoutCallback);
		}

		public void TryLogin()
		{
			GoogleGamesPlugin.Login(false, LoginCallback);
		}
		
		/// <summary>
		/// Updates IsAuthenticated through LoginCallback before passing the same flags to the
		/// optional callback.
		/// </summary>
		public void ForceLogin(Action<bool, bool> callback)
		{
			GoogleGamesPlugin.Login(true, (success, granted) => 
			{
				LoginCallback(success, granted);
				if(callback != null) callback(success, granted);
			});
		}
		
		public void Logout()
		{
			GoogleGamesPlugin.Logout();
			OnLogout();
		}
		
		public void ShowAchievements()
		{
			if(!IsAuthenticated)
				return;
			
			GoogleGamesPlugin.ShowAchievements();
		}
		
		public void ReportScore(Dictionary<int, long> scores)
		{
			if(!IsAuthenticated)
				return;

			// Unlike Game Center, this makes one plugin call per board. An unknown board key
			// throws KeyNotFoundException partway through, after earlier boards were sent.
			foreach(var pair in scores)
				GoogleGamesPlugin.ReportRaiting(_boardIds[pair.Key], pair.Value);
		}

		public void ReportAchievement(Dictionary<string, int> achievementsProgress)
		{
			if(!IsAuthenticated)
				return;

			if(achievementsProgress == null || achievementsProgress.Count == 0)
				return;

			// Same filtering as in GameCenterManager. No failure result comes back here, though,
			// so a cached key is removed only by Clear.
			lock(_achievementsCache)
			{
				foreach(var pair in _achievementsCache)
				{
					int progress;
					if(achievementsProgress.TryGetValue(pair.Key, out progress) && progress == pair.Value)
						achievementsProgress.Remove(pair.Key);
				}
				
				foreach(var pair in achievementsProgress)
					_achievementsCache[pair.Key] = pair.Value;
			}

			if(achievementsProgress.Count == 0)
				return;

			AppModel.MainThread.DispatchOrEnqueue("SocialManager_GooglePlayGamesManager_ReportAchievement", () =>
			{
				foreach(var pair in achievementsProgress)
				{
					Log.InfoFormat("Report GooglePlay achievement: [AchievementKey={0}] [Progress={1}]", pair.Key, pair.Value);
					GoogleGamesPlugin.ReportAchievements(pair.Key, pair.Value);
				}
			});
		}
		
		public void Clear()
		{
			lock(_achievementsCache)
				_achievementsCache.Clear();
		}
		
		/// <summary>
		/// Any failure sets IsAuthenticated to false; granted only changes the log message.
		/// </summary>
		private void LoginCallback(bool success, bool granted)
		{
			if(success)
			{
				Log.InfoFormat("GooglePlayGames auth success: [UserName={0}]", GoogleGamesPlugin.AccountName);
				IsAuthenticated = true;
			}
			else if(!granted)
			{
				Log.Warn("GooglePlayGames auth failed! Not granted!");
				IsAuthenticated = false;
			}
			else
			{
				Log.Warn("GooglePlayGames auth failed!");
				IsAuthenticated = false;
			}
		}

		/// <summary>
		/// Clearing the cache first means progress is sent again in full after the next login.
		/// </summary>
		private void OnLogout()
		{
			Clear();
			IsAuthenticated = false;
		}

		private void InternalLogoutCallback()
		{
			Log.Info("GooglePlayGames logount via native UI");
			OnLogout();
		}
	}
	
	public class SocialManager
	{
		/// <summary>
		/// The int values double as the keys of the score dictionaries and of each manager's
		/// _boardIds.
		/// </summary>
		public enum Boadrs 
		{
			Attack,
			Defence,
			Robbery,
			RaidLocation,
			Experience,
		}

		public readonly GameCenterManager GameCenter = new GameCenterManager();

		public readonly GooglePlayManager GooglePlay = new GooglePlayManager();

		public readonly FacebookManager Facebook = new FacebookManager();

		public readonly WeiboManager Weibo = new WeiboManager();

		public readonly ViberManager Viber = new ViberManager();

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Facebook is set up through two commands rather than through the Facebook field. Game
		/// Center has no step here and authenticates only when Login is called.
		/// </summary>
		public void Init()
		{
			GooglePlay.Init();
            new Assets.Core.Model.Common.SocialInteraction.Facebook.Commands.InitFacebookCmd().Execute();
            new Assets.Core.Model.Common.SocialInteraction.Facebook.Commands.ActivateFacebookCmd().Execute();
			Weibo.Init();
			Viber.Init();
		}

		public void ReportRaiting(Boadrs board, long score)
		{
			// For example, (Defence, 300) becomes {1: 300}.
			var scores = new Dictionary<int,long>();
			scores.Add((int)board, score);
			ReportRaitings(scores);
		}

		public void ReportRaitings(Dictionary<int,long> scores)
		{
			if(scores == null || scores.Count == 0)
				return;
			
			// The batch is skipped only when every score is zero. One nonzero score sends them
			// all, zeros included.
			var needsToReport = false;
			foreach(var pair in scores)
			{
				if(pair.Value == 0)
					continue;
				
				needsToReport = true;
				break;
			}
			
			if(!needsToReport)
				return;
			
			// Both managers receive the same dictionary, and each returns early if it is not
			// authenticated. The log prints the int key, not the board name.
			AppModel.MainThread.DispatchOrEnqueue("SocialManager_ReportBoardsStatistic", () =>
			{
				foreach(var pair in scores)
					Log.InfoFormat("Report raiting: [Board={0}] [Score={1}]", pair.Key.ToString(), pair.Value);
			
				GameCenter.ReportScore(scores);
				GooglePlay.ReportScore(scores);
			});
		}
		
		public void Clear()
		{
			GameCenter.Clear();
			GooglePlay.Clear();
			Facebook.Clear();
			Viber.Clear();
		}
	}
}
