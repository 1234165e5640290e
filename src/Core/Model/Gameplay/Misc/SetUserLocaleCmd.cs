/*
 * Asks the game server to set the user's locale and, on an OK reply, stores the same string in the
 * local game-server credentials.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Gameplay.Misc
{
    public class SetUserLocaleCmd : GameCmd<string, Void>
    {
        private readonly string _locale;

        public SetUserLocaleCmd(string locale)
        {
            EventCategory = EventCategory.Settings;

            _locale = locale;

            Init("SetUserLocale", locale);
        }

        protected override void OnOk(Void result)
        {
            // The locale is checked only after the server has replied, so a null or empty value is
            // still sent and surfaces here as an exception instead of an update.
            if (String.IsNullOrEmpty(_locale))
            {
                throw new NullReferenceException("SetUserLocaleCmd: _locale is null or empty.");
            }

            AppModel.Settings.GameServer.Credentials.Locale = _locale;
        }
    }
}
