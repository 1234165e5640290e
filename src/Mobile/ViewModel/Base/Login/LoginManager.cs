using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.CommonTimer;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Bundles;
using Assets.Core.Model.Gameplay.Login.Cache;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Json;
using LoginManagerBase = Assets.Core.ViewModel.Common.Login.LoginManagerBase;

namespace Assets.Mobile.ViewModel.Base.Login
{
	/// <summary>
	/// The login from the loading scene to the main scene: authenticates the device's user on the
	/// auth server, loads the bundles of its manifest, signs in to the game server (following a
	/// redirection), starts the model with the user and the static data, and switches to the main
	/// scene, raising the loading stages on the way. When the user has to choose how to log in,
	/// the intro scene is shown first and its choice continues the login. A failed login starts
	/// again, after a pause once it has failed too often.
	/// </summary>
	public class LoginManager : LoginManagerBase
	{
		#region Fields

		private AuthenticateCmd.Output _authenticated;

		private SignInResultDto2 _signedIn;

		private ITimer _retryTimer;

		#endregion Fields

		#region Login steps

		/// <summary>
		/// The settings the commands read are made anew for this login: the device, the auth
		/// server of the build settings, the game server credentials with the device's locale.
		/// </summary>
		protected override void OnStartLogin()
		{
			Log.InfoFormat("Login started [option={0}]", LoginParams.Option);

			var settings = AppModel.Settings;
			settings.Device = CreateDeviceData(settings.Device);
			settings.AppBundleName = DeviceManager.GetBundleName();
			settings.AuthServer = new AuthServerSettings(BuildSettings.AuthSettings.Url);
			settings.GameServer = new GameServerSettings(BuildSettings.ClientVersion, settings.GetDeviceCulture().Name);
			settings.SocialUser = new CommonSocialData { FriendIds = new List<string>() };
			settings.Bundles = new BundleSettings();

			if (StaticDataCache == null)
				StaticDataCache = new StaticDataCache();
			if (ManifestCache == null)
				ManifestCache = new ManifestCache();

			AppModel.Auth.Initialize();
			AppViewModel.Config.ApplyForceLoginIfRequired();
		}

		/// <summary>
		/// A login that needs the user's choice waits in the intro scene, which continues it.
		/// </summary>
		protected override void ChooseAuthWay()
		{
			if (LoginParams.Option == AuthOption.InteractionRequired && LoginParams.ExplicitLogin == null)
			{
				Log.Info("Login waits for the user's choice");
				AppViewModel.SwitchToScene(SceneId.IntroLoading, null);
				return;
			}

			ContinueAuth();
		}

		protected override void ContinueAuth()
		{
			StartedLogin = LoginParams;

			var cmd = new ComplexCmd(Authenticate, GetManifest, LoadBundles, SignIn, StartModel, PostSignIn, LoadDelayedBundles, SwitchToMainScene);
			cmd
				.IfOk(OnLoggedIn)
				.IfError(OnLoginFailed);
			CurrentCmd = cmd;
			cmd.Execute();
		}

		private void Authenticate(Action<Exception> next)
		{
			StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticating);

			var cmd = new AuthenticateCmd(LoginParams.ExplicitLogin);
			cmd
				.IfOk(() =>
				{
					var output = cmd.ResultDto;
					if (output == null || output.Success == null)
					{
						next(new CreatedWithStacktraceException("Authentication gave no user", true));
						return;
					}

					_authenticated = output;
					var settings = AppModel.Settings;
					settings.GameServer.Update(output);
					settings.SocialUser.Data = output.Success.SocialData;
					settings.SocialUser.NetworkConnectionDto = output.Success.NetworkConnectionDto;

					Log.InfoFormat("Authenticated [user={0}, cluster={1}]", settings.GameServer.Credentials.UserSocialId, settings.GameServer.Cluster.Id);
					StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticated);
					next(null);
				})
				.IfError(() => next(new CreatedWithStacktraceException("Authentication failed: " + cmd.FaultDto, true)))
				.Execute();
		}

		/// <summary>
		/// The manifest comes from the auth server unless the cached one is still current; a
		/// manifest that can't be had leaves the bundles unloaded.
		/// </summary>
		private void GetManifest(Action<Exception> next)
		{
			var cmd = new GetManifestCmd(ManifestCache.GetHash());
			cmd
				.IfOk(() =>
				{
					var dto = cmd.Response.Dto;
					VersionedManifest manifest;
					if (!string.IsNullOrEmpty(dto.ManifestSerialized))
					{
						manifest = dto.ManifestSerialized.FromJsonStr<VersionedManifest>();
						ManifestCache.Save(dto.ManifestHash, manifest);
					}
					else
					{
						manifest = ManifestCache.Load();
					}

					if (dto.DeviceSpecificInfo != null)
						manifest.Manifest.UrlSuffix = dto.DeviceSpecificInfo.Suffix;

					Log.InfoFormat("Bundles manifest {0}", manifest.Version);
					AppModel.Settings.Bundles.Manifest = manifest.Manifest;
					next(null);
				})
				.IfError(() =>
				{
					Log.WarnFormat("No bundles manifest: {0}", cmd.Response.FaultDto);
					next(null);
				})
				.Execute();
		}

		private void LoadBundles(Action<Exception> next)
		{
			var bundles = AppViewModel.AppView.Bundles;
			bundles.Uninitialize();
			bundles.Initialize();
			bundles.SetLocale(AppModel.Settings.GetDeviceCulture());
			LoadRequiredBundles(GlobalEventGameLoadingProgress.BundlesLoading, next);
		}

		/// <summary>
		/// Signs in where the auth server sent the user; a segment that redirects is asked again
		/// at the address it gives.
		/// </summary>
		private void SignIn(Action<Exception> next)
		{
			StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.SingIn);

			var inviter = _authenticated.Success.Inviter;
			var cmd = new SignInCmd(
				inviter == null ? null : AuthManager.CreateSocialId(inviter.InviterSocialId),
				inviter == null ? default(SocialInvitationNetworkId) : inviter.SocialInvitationNetworkId,
				StaticDataCache.GetKnownHashes());
			ExecuteSignIn(cmd, next);
		}

		private void ExecuteSignIn(SignInCmd cmd, Action<Exception> next)
		{
			cmd
				.IfOk(() =>
				{
					var result = cmd.Response.Dto;
					var redirection = result.SignInResult.RedirectionSegmentAddress;
					if (!string.IsNullOrEmpty(redirection))
					{
						Log.InfoFormat("Sign-in redirected to {0}", redirection);
						StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Redirecting);
						ExecuteSignIn(new SignInCmd(cmd, redirection), next);
						return;
					}

					_signedIn = result;
					next(null);
				})
				.IfError(() => next(new CreatedWithStacktraceException("Sign-in failed: " + cmd.Response.FaultDto)))
				.Execute();
		}

		/// <summary>
		/// The static data comes with the sign-in when the server doesn't know it is cached here;
		/// otherwise it is read from the cache by its hash.
		/// </summary>
		private void StartModel(Action<Exception> next)
		{
			var signIn = _signedIn.SignInResult;

			var staticData = _signedIn.StaticData;
			if (staticData != null)
				StaticDataCache.Save(signIn.StaticDataHash, staticData);
			else
				staticData = StaticDataCache.Load(signIn.StaticDataHash);
			StaticData.SetCurrent(staticData);

			AppModel.Settings.Update(signIn);
			AppModel.ServerTime.Update(signIn.ServerTime);
			AppModel.AbTest.Update(signIn.AbTestGroupIds);
			AppModel.UserNotes.Update(signIn.UserNotes);
			AppModel.Payments.LoadStore(signIn.UnityProducts);
			AppModel.AllianceNotes.Update(signIn.AllianceNotes);

			Log.InfoFormat("Signed in [user={0}, session={1}]", signIn.User.Id, signIn.SessionId);
			AppModel.Start(signIn.User, signIn.UserFriendIds, user =>
			{
				user.Messages.SetGlobalMessages(signIn.LastGlobalMessages);
				user.Quests.Update(signIn.Quests);
				user.Quests.CacheStates();
				user.Vip.LevelUpOnSignIn = signIn.VipLevelUp == true;
				user.Shop.SetRessurectionPrices(signIn.ResurrectionPrices);
				AppModel.Chat.Init(signIn.ChatUsersPerRadioRoom, signIn.ChatUsersPerRegionalRoom, signIn.ChatMaxMessagesPerRoom);
			});
			next(null);
		}

		/// <summary>
		/// What the server adds after the sign-in (radar, ratings) is welcome but not needed to
		/// play, so its failure doesn't stop the login.
		/// </summary>
		private void PostSignIn(Action<Exception> next)
		{
			new PostSignInCmd()
				.IfFinished(() => next(null))
				.Execute();
		}

		/// <summary>
		/// Bundles are loaded again for the account's locale.
		/// </summary>
		private void LoadDelayedBundles(Action<Exception> next)
		{
			AppViewModel.AppView.Bundles.SetLocale(AppModel.GetCurrentCulture());
			LoadRequiredBundles(GlobalEventGameLoadingProgress.DelayedBundlesLoading, next);
		}

		private void SwitchToMainScene(Action<Exception> next)
		{
			StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.MainSceneLoading);
			AppViewModel.SwitchToScene(SceneId.Main, () => next(null));
		}

		/// <summary>
		/// Goes on once the required bundles of the manifest are loaded; without a manifest there
		/// is nothing to wait for.
		/// </summary>
		private void LoadRequiredBundles(GlobalEventGameLoadingProgress stage, Action<Exception> next)
		{
			if (AppModel.Settings.Bundles.Manifest == null)
			{
				StaticEvent.DispatchEnqueue(stage);
				next(null);
				return;
			}

			var bundles = AppViewModel.AppView.Bundles;
			Action<Exception> loaded = null;
			loaded = e =>
			{
				bundles.RequiredLoaded -= loaded;
				next(e);
			};
			bundles.RequiredLoaded += loaded;
			bundles.Load(stage);
		}

		#endregion Login steps

		#region Login end

		private void OnLoggedIn()
		{
			Log.Info("Logged in");
			LoginConnectionStatus.OnOk();
			Clear();
		}

		/// <summary>
		/// The login starts again from the loading scene, at once for the first failures and
		/// after a pause when they come too often.
		/// </summary>
		private void OnLoginFailed()
		{
			var loginParams = LoginParams;
			LoginConnectionStatus.OnError();
			var timeout = LoginConnectionStatus.GetTimeout();
			Log.WarnFormat("Login failed, starting again in {0} ms", timeout);
			Clear();

			_retryTimer = CommonTimerCreator.Create(state => AppViewModel.Restart(loginParams), null, timeout, System.Threading.Timeout.Infinite);
		}

		protected override void Clear()
		{
			CurrentCmd = null;
			StartedLogin = null;
			_authenticated = null;
			_signedIn = null;

			if (_retryTimer != null)
			{
				_retryTimer.Dispose();
				_retryTimer = null;
			}
		}

		#endregion Login end

		#region Device

		/// <summary>
		/// The device as the auth and game servers are told of it; the push token already received
		/// is kept.
		/// </summary>
		private static DeviceData CreateDeviceData(DeviceData previous)
		{
			return new DeviceData
			{
				DeviceType = DeviceOSId.Android,
				DeviceLocale = DeviceManager.GetLocale(),
				OperatingSystem = DeviceManager.GetOperatingSystem(),
				OsVersion = DeviceManager.GetOsVersion(),
				Device = DeviceManager.GetDevice(),
				DeviceCodeName = DeviceManager.GetDeviceCodeName(),
				PushNotificationsToken = previous == null ? null : previous.PushNotificationsToken,
				ApplicationClientName = BuildSettings.ProductName,
				BuildVersion = BuildSettings.BundleVersion,
				AppClientVersion = BuildSettings.ClientVersion,
				ModelAndProduct = DeviceManager.GetModelAndProduct(),
				ApiLevel = DeviceManager.GetApiLevel(),
				IncrementalVersion = DeviceManager.GetIncrementalVersion(),
				AndroidId = DeviceManager.GetAndroidId(),
				VersionCode = DeviceManager.GetVersionCode(),
				AdvertiserIdentifier = DeviceManager.GetAdvertiserId(),
				VendorIdentifier = DeviceManager.GetVendorId()
			};
		}

		#endregion Device
	}
}
