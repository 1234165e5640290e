/*
 * Four graded frame-overload levels, None through High, numbered one to four.
 */
namespace Assets.Core.Dependencies.CoroutineThreading.Enum
{
    public enum FrameOverload
    {
        None = 1,
        Low = 2,
        Medium = 3,
        High = 4
    }
}
