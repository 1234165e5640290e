using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Network.GameServer.Managers
{
    /// <summary>
    /// Stamps user requests with what the client knows and hands over the changes it made
    /// locally, and applies the user refresh that comes back. A request that fails gives its
    /// handed-over changes back, so the next request sends them again.
    /// </summary>
    public static class UserRequestResponseManager
    {
        private static volatile bool _fullRefreshRequested;

        /// <summary>
        /// The next request asks the server for the whole user.
        /// </summary>
        public static void RequestFullRefresh()
        {
            _fullRefreshRequested = true;
        }

        public static void InitRequestDto(UserEditGuard user, RequestDto dto)
        {
            dto.IsForceRefresh = _fullRefreshRequested;
            _fullRefreshRequested = false;
            dto.KnownUserRevision = user.Revision;
            dto.KnownServerTime = AppModel.ServerTime.UtcNow;
            dto.LastKnownMessageId = user.Messages.Repository.LastKnownMessageId;
            dto.MessagesRemoveIds = user.Messages.PurgeRemovedMessages();
            dto.MessagesMarkAsReadIds = user.Messages.PurgeReadMessages();
            dto.GlobalMessagesMarkAsReadIds = user.Messages.PurgeReadGlobalMessages();
            dto.FavoriteUsers = user.KnownUsers.GetChangedFavoriteUsers();
            dto.UpdatedSettings = user.GameSettings.GetIfDirty();
            dto.UpdatedChatSettings = user.ChatSettings.GetIfDirty();
            dto.ClickedResourceBuildingIds = user.Sector.PurgeClickedBuildings();
            dto.DragonHitsMade = user.Dragon.PurgeHits();
        }

        /// <summary>
        /// Gives back what InitRequestDto took from the user. Settings stay as they are: they are
        /// sent again with their next change.
        /// </summary>
        public static void UndoRequestDto(UserEditGuard user, RequestDto dto)
        {
            if (dto.IsForceRefresh)
                RequestFullRefresh();
            if (dto.MessagesRemoveIds != null)
                user.Messages.UndoPurgeRemovedMessages(dto.MessagesRemoveIds);
            if (dto.MessagesMarkAsReadIds != null)
                user.Messages.UndoPurgeReadMessages(dto.MessagesMarkAsReadIds);
            if (dto.GlobalMessagesMarkAsReadIds != null)
                user.Messages.UndoPurgeReadGlobalMessages(dto.GlobalMessagesMarkAsReadIds);
            if (dto.FavoriteUsers != null)
                user.KnownUsers.UndoPurgeModifiedUsers(dto.FavoriteUsers);
            if (dto.ClickedResourceBuildingIds != null)
                user.Sector.UndoPurgeClickedBuildings(dto.ClickedResourceBuildingIds);
            user.Dragon.UndoPurgeHits(dto.DragonHitsMade);
        }

        /// <summary>
        /// Returns true when the response carried the whole user ("g"), which then replaces the
        /// local user; the changes not yet sent are applied again on top of it. Otherwise only the
        /// revision and the normalization time are taken, with the new quests, messages and alliance
    /// bonus history.
        /// </summary>
        public static bool ProcessResponseDto(UserEditGuard user, ResponseDto dto)
        {
            if (dto.RefreshTimeoutMs > 0)
                AppModel.Settings.GameServer.UserRefreshTimeoutSec = (int)(dto.RefreshTimeoutMs / 1000);

            user.Quests.Update(dto.Quests);

            if (dto.RefreshResults != null && dto.RefreshResults.UserNotes != null)
                AppModel.UserNotes.Update(dto.RefreshResults.UserNotes);

            if (dto.AllianceTacticsNormalizableData != null)
                user.Alliance.Tactics.Update(dto.AllianceTacticsNormalizableData);

            var fullRefresh = dto.UserGameData != null;
            if (fullRefresh)
            {
                user.UpdateOnFullUserRefresh(dto.UserGameData);
                user.Messages.ApplyReadMessages();
                user.Messages.ApplyDeletedMessages();
                if (user.Messages.GlobalMessages != null)
                    user.Messages.ApplyReadGlobalMessages();
                user.Dragon.ApplyHits();
            }
            else if (user.RawGameData.UpdateOnPartialUserRefresh(dto.UserRevision, dto.UserNormalizationTime))
            {
                Normalizer.Normalize(user, dto.UserNormalizationTime.Value);
            }

            AddMessages(user, dto);
            return fullRefresh;
        }

        private static void AddMessages(UserEditGuard user, ResponseDto dto)
        {
            if (dto.Messages == null && dto.MessagesCountByGroup == null)
                return;

            if (dto.Messages != null)
            {
                foreach (var message in dto.Messages.Where(m => user.Messages.Repository.GetMessage(m.Header.Id) == null))
                {
                    user.Messages.Repository.Add(message, true);
                    user.Messages.ProcessBattle(message);
                }
            }
            user.Messages.Repository.Update(dto.MessagesCountByGroup, dto.Messages);

            if (dto.Messages != null && dto.Messages.Count > 0)
                user.Messages.OnMessagesAdded.Enqueue();
            user.Messages.OnMessagesChanged.Enqueue();
        }
    }
}
