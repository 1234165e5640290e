/*
 * Backs the teleport confirmation popup for either a direct or a random teleport, chosen by
 * State.IsDirectTeleport. Set fills captions and info texts from TeleportHelper and reads the
 * current position and sector skin from the user model. It takes the target position from
 * GetMapPosition, which returns null here and is virtual, so a subclass can supply it. OnOkAction
 * opens the result popup after a teleport.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class BaseTeleportActionPopupContext : PopupContext<BaseTeleportActionPopupContext.State>
    {
        #region State class
        public class State
        {
            public bool IsDirectTeleport; // direct teleport if true or random if false.
            public UserNote Note;
            public MapPos Position;
            public Action OnUseTeleport;
        }
        #endregion

        #region Properties

        /// <summary>
        /// 1 for a direct teleport, 0 for a random one.
        /// </summary>
        public readonly IntProperty TeleportTypeId = new IntProperty();
        public readonly StringProperty Caption = new StringProperty();
        public readonly StringProperty ImportantInfo = new StringProperty();

        public readonly StringProperty NewMapPos = new StringProperty();
        public readonly StringProperty CurrentMapPos = new StringProperty();

        public readonly StringProperty GenaralInfo = new StringProperty();
        public readonly Property<SectorSkinType> SkinType = new Property<SectorSkinType>();
        /// <summary>
        /// Both start at -1, and each call to Set fills only one of them, depending on whether the
        /// sector has a skin type.
        /// </summary>
        public readonly IntProperty SectorIconId = new IntProperty(-1);
        public readonly IntProperty SectorSkinId = new IntProperty(-1);
        public readonly IntProperty SectorMainSkinId = new IntProperty();
        
        #endregion

        public BaseTeleportActionPopupContext()
        {
        }

        protected virtual void ChangeMapPosition()
        {
        }


        #region Protected methods

        protected virtual string GetMapPosition()
        {
            return null;
        }

        #region Overridden methods

        protected override void Set()
        {
            // Without state nothing is filled, so every property keeps its initial value.
            if (CurrentState == null)
            {
                return;
            }

            TeleportTypeId.Set(CurrentState.IsDirectTeleport ? 1 : 0);
            Caption.Set(TeleportHelper.GetActionPopupCaption(CurrentState.IsDirectTeleport));
            ImportantInfo.Set(TeleportHelper.GetImportantTeleportInfo(CurrentState.IsDirectTeleport));
            GenaralInfo.Set(TeleportHelper.GetGeneralTeleportInfo(CurrentState.IsDirectTeleport));

            using (var user = AppModel.ReadUser())
            {
                CurrentMapPos.Set(LocationsHelper.GetMapPosString(user.MapPos));

                // A sector with skin data and a skin type id other than -1 shows that skin;
                // otherwise the icon is picked from the user's experience level.
                if (user.Sector.SkinData != null && user.Sector.SkinData.CurrentSkinTypeId != -1)
                {
                    SkinType.Set(StaticData.GetSectorSkinType(user.Sector.SkinData.CurrentSkinTypeId));
                    SectorSkinId.Set(SkinType.Value.Id);
                }
                else
                {
                    SectorIconId.Set(GlobalMapSectorsHelper.GetSectorSkin(user.Experience.Level));
                }

                // Computed from the user together with the user's own note, looked up by
                // AppModel.UserId.
                SectorMainSkinId.Set(GlobalMapSectorsHelper.GetSectorFullSkinId(user, AppModel.UserNotes[AppModel.UserId]));
            }

            // Set after the read guard is released; GetMapPosition is not given the user.
            NewMapPos.Set(GetMapPosition());
        }

        /// <summary>
        /// A directed teleport refreshes the global map before the result popup opens; the popup
        /// then shows the direct or random result text to match.
        /// </summary>
        protected void OnOkAction(bool isDirectedTeleportType)
        {
            if (isDirectedTeleportType)
            {
                AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.RefreshMap();
            }

            AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                new TeleportationUnavailablePopupContext.State(isDirectedTeleportType
                    ? TeleportInfoType.DirectTeleportResultInfo
                    : TeleportInfoType.RandomTeleportResultInfo));
        }

        public override void ClosePopup()
        {
            Close(true);
        }
        #endregion

        #endregion
    }
}
