namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Names of game server methods that more than one place names; the value is the method name
    /// the request carries.
    /// </summary>
    public static class CmdHandlerNames
    {
        public const string ActivateWisdomSkill = "ActivateWisdomSkill";
        public const string BuyWisdomSkill = "BuyWisdomSkill";

        /// <summary>
        /// Tag of the visit as a whole, whether the town is switched locally or loaded.
        /// </summary>
        public const string VisitUser = "VisitUser";

        /// <summary>
        /// The server method that loads another user's town.
        /// </summary>
        public const string VisitUser3 = "VisitUser3";
    }
}
