/*
 * Level changes and scene loads both lead to a refresh, since OnLoad only marks the context dirty.
 * On the main scenes a refresh reports the level to advertising, logs level gains to Facebook
 * tracking, may show the level-up popup and enables Game Center from level 3. After the popup
 * closes, its callback tries the aggressive pack form and falls back to the Google Play alert.
 * OldLevel is stored in user data and advanced right after the popup opens, so a later refresh at
 * the same level shows nothing.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
  using Assets.Core.Model;
  using Assets.Core.Model.Gameplay;
  using Assets.Core.Model.Gameplay.Static;
  using Assets.Core.ViewModel;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
  using Assets.Mobile.ViewModel.Base.Popups;

  public class LevelUpManagerContext : RefreshableContext
  {
    private const int AggressivePackAppearanceLevel = 10;
    private const int GooglePlayAppearanceLevel = 3;

    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.Enable(user.Experience.OnLevelChanged);

      // Each Subscribe call adds this handler, and OnDisabled removes it, so the two must stay
      // paired.
      AppViewModel.OnSceneLoaded += OnLoad;
    }

    protected override void OnDisabled()
    {
      base.OnDisabled();
      AppViewModel.OnSceneLoaded -= OnLoad;
    }

    private void OnLoad()
    {
      MarkAsDirty();
    }

    protected override void Refresh(UserReadGuard user)
    {
      // Outside Main and MainSync nothing runs and OldLevel stays unchanged. The pending popup
      // then appears after a main scene loads, because OnLoad marks the context dirty.
      if (AppViewModel.AppView.CurrentScene != SceneId.Main && AppViewModel.AppView.CurrentScene != SceneId.MainSync)
      {
        return;
      }

      AppModel.Advertising.TryReportReachesLevel(user.Experience.Level);

      // A null OldLevel means no earlier level is recorded, so nothing is logged.
      if (user.Experience.OldLevel != null && user.Experience.Level > user.Experience.OldLevel)
      {
        AppModel.Social.Facebook.TrackingManager.LogLevelAchieved(user.Experience.Level, user.RawSocialData.SocialId);
      }

      TryShowLevelUpPopup(user);
      TryLoginToGameCenter(user);
    }

    private void TryLoginToGameCenter(UserReadGuard user)
    {
      if (user.Experience.Level < GooglePlayAppearanceLevel)
      {
        return;
      }

      AppModel.Social.GameCenter.IsAvaliable = true;

      if (!AppModel.Social.GameCenter.IsAuthenticated)
      {
        AppModel.Social.GameCenter.Login();
      }
    }

    private static void TryShowLevelUpPopup(UserReadGuard user)
    {
      var oldLevel = user.Experience.OldLevel;
      var level = user.Experience.Level;

      if (oldLevel == null)
      {
        return;
      }

      if (level <= oldLevel)
      {
        return;
      }

      // Experience is the difference between the entries for this level and the one before. For
      // level 5 that is PointsForLevel[4] - PointsForLevel[3]; for level 1 it is PointsForLevel[0]
      // - 0.
      var previousLevelExperience = level <= 1 ? 0 : StaticData.Current.UserLevelData.PointsForLevel[level - 2];
      var currentLevelExperience = StaticData.Current.UserLevelData.PointsForLevel[level - 1];
      var experience = currentLevelExperience - previousLevelExperience;

      var levelUpState = new LevelUpContext.State
      {
        OldLevel = oldLevel.Value, 
        NewLevel = level,
        Experience = experience,
        Callback = () => 
        {
          if (TryOpenAggressivePackForm())
          {
            return;
          }

          TryShowGooglePlusAlert();
        }
      };

      AppViewModel.Alerts.Open(PopupType.LevelUpPopup, levelUpState);

      // Writing the current level back makes the next refresh hit level <= oldLevel and return, so
      // the popup shows once per gain.
      using (var editUser = AppModel.EditUser())
      {
        editUser.Experience.OldLevel = user.Experience.Level;
      }
    }

    private static bool TryOpenAggressivePackForm()
    {
      if (!AppModel.Settings.Features.AggressivePacks.Enabled)
      {
        return false;
      }

      // The callback opens its own read guard instead of using the guard passed to Refresh. The
      // form needs the feature enabled, exactly level 10 and a non-null first deposit state.
      using (var user = AppModel.ReadUser())
      {
        if (user.Experience.Level != AggressivePackAppearanceLevel)
        {
          return false;
        }
        
        var questState = user.Quests.GetFirstDepositState();
        if (questState == null)
        {
          return false;
        }
      }

      AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State());
      return true;
    }

    private static bool TryShowGooglePlusAlert()
    {
      // The alert needs Google Play to be supported but not authenticated, and the level to be
      // exactly 3. The callback ignores the returned bool.
      if (!AppModel.Social.GooglePlay.IsSupported || AppModel.Social.GooglePlay.IsAuthenticated)
      {
        return false;
      }

      using (var user = AppModel.ReadUser())
      {
        if (user.Experience.Level != GooglePlayAppearanceLevel)
        {
          return false;
        }
      }

      AppViewModel.Alerts.Open(PopupType.GooglePlayPopup);
      return true;
    }
  }
}
