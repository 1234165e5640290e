/*
 * Exposes a static CheckLaunchParams entry point whose body is empty, so calling it has no effect.
 */
namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public static class LaunchNativeManager
    {
        public static void CheckLaunchParams()
        {
        }
    }
}
