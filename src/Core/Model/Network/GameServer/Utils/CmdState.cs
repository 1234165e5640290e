/*
 * Command lifecycle states 0 to 2; Inactive at 0 is the default value.
 */
namespace Assets.Core.Model.Network.GameServer.Utils
{
    public enum CmdState
    {
        Inactive = 0,
        Active = 1,
        Finishing = 2,
    }
}
