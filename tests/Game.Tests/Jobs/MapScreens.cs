using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Military.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The map, battle and ratings screens that their openers give a state, made as they make it.
    /// </summary>
    public sealed class MapScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                // A battle report's row in the mail's military tab.
                yield return new ScreenOpening
                {
                    Screen = FormType.BattleResultForm,
                    State = () =>
                    {
                        using (var user = AppModel.ReadUser())
                            return new BattleResultContext.State { MessageId = user.Messages.Repository.Messages.First(m => m.HasBattleResultData).Header.Id };
                    }
                };
                // The personal ratings' "my rating" button.
                yield return new ScreenOpening
                {
                    Screen = FormType.OwnRatingForm,
                    State = () => new OwnRatingContext.State { UserId = AppModel.UserId, Period = RatingPeriod.ThisWeek }
                };
                // The main scene's radar button.
                yield return new ScreenOpening
                {
                    Screen = FormType.RadarForm,
                    State = () => new RadarContext.State(RadarContext.Tab.RaidLocations)
                };
                // A raid location on the map.
                yield return new ScreenOpening
                {
                    Screen = PopupType.GlobalMapRaidLocationMenuPopup,
                    State = () =>
                    {
                        using (var user = AppModel.ReadUser())
                            return user.Raids.Locations.First();
                    }
                };
                // The map's teleport button while the user has no teleport item.
                yield return new ScreenOpening
                {
                    Screen = PopupType.TeleportationUnavailablePopup,
                    State = () =>
                    {
                        var map = (MilitaryGlobalMapContext)AppViewModel<MainSceneManager>.Impl.Context.GlobalMap;
                        var position = map.CurrentPosition.Value;
                        return new MilitaryTeleportationUnavailablePopupContext.State(TeleportInfoType.ItemInfo, map.OnSectorTeleportClick, new MapPos(position.X, position.Y), true);
                    }
                };
            }
        }
    }
}
