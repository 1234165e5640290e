/*
 * Error categories numbered 0 to 4 by position, with Logic = 0 as the default.
 */
namespace Assets.Core.Model.Common.Errors
{
    public enum ErrorType
    {
        Logic,
        Connection,
        Server,
        Specific,
        Unknown,
    }
}
