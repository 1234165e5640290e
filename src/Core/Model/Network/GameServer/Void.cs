namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Stands for "no data" as the input or output type of a command. Requests and responses test
    /// for it by type and then send or parse the plain DTO without a value.
    /// </summary>
    public class Void
    {
        public static readonly Void Instance = new Void();
    }
}
