/*
 * Gives access to the user's chat settings held in UserGameData. Get hands out a copy, so callers
 * can edit it without touching the stored object; Update stores the given instance itself, queues
 * ChatChanged and marks the settings dirty. GetIfDirty returns the stored instance once per Update
 * and null after that, until the next Update.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Chat {
    public abstract class ChatSettingsWrapperReadOnly {
        protected UserGameData GameData;
        protected bool SettingsDirty;

        public UserEvent ChatChanged = new UserEvent("ChatSettingsWrapper.ChanChanged");

        protected ChatSettingsWrapperReadOnly(User user) {
            GameData = user.GameData.MustBeUpdatable();            
        }

        public UserChatSettings Get() {            
            return GameData.UserChatSettings == null ? null : GameData.UserChatSettings.Clone();
        }

        public UserChatSettings GetIfDirty() {
            if (!SettingsDirty) {
                return null;
            }
            SettingsDirty = false;
            return GameData.UserChatSettings;
        }
    }

    public class ChatSettingsWrapper : ChatSettingsWrapperReadOnly {
        public ChatSettingsWrapper(User user) : base(user) {
        }

        public void Update(UserChatSettings settings) {
            GameData.UserChatSettings = settings;
            ChatChanged.Enqueue();
            SettingsDirty = true;
        }
    }
}
