/*
 * Error codes of a messaging service: Success is 0, the other named errors run 1 to 14, and -200
 * lies apart from that range.
 */
namespace Assets.Core.Model.Network.ViberServer
{
    public enum ViberErrorCode
    {
        Success = 0,
        InternalFailure = 1,
        BadAppId = 2,
        NotPermitted = 3,
        NotRegistered = 4,
        NotAuthenticated = 5,
        ReceiverNotReg = 6,
        InvalidData = 7,
        InvalidMessageType = 8,
        InvalidDestination = 9,
        NoSuitableDevice = 10,
        AppsApiBadParameters = 11,
        AppsApiAppBlocked = 12,
        AppsApiTimeout = 13,
        AppsApiMessageTypeBlocked = 14,
        RestStatusNoPostData = -200,
    }
}
