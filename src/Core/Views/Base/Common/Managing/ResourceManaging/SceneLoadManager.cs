/*
 * Loads scenes by casting a SceneId to a build index, so the enum's values must match the scenes'
 * order in the build settings. Each load is logged before it starts.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    /// <summary>
    /// Loads the game's scenes; a SceneId is the scene's index in the build.
    /// </summary>
    public class SceneLoadManager : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void LoadScene(SceneId sceneId)
        {
            Log.Info("Loading scene: " + sceneId);
            SceneManager.LoadScene((int) sceneId);
        }

        public AsyncOperation LoadSceneAsync(SceneId sceneId)
        {
            Log.Info("Loading scene asynchronously: " + sceneId);
            // The caller gets the AsyncOperation and uses it to follow progress and completion.
            return SceneManager.LoadSceneAsync((int) sceneId);
        }
    }
}
