/*
 * Logged command steps numbered upward from Start = 1, so the value 0 names no member.
 */
namespace Assets.Core.Model.Common.Logging.Records
{
    public enum CommandActionType
    {
        Start = 1,
        BeginGetRequestStream,
        EndGetRequestStream,
        EndGetResponse,
        HandleTimeout,
        Abort,
        Restart,
        Restore,
        Exception
    }
}
