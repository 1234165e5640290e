/*
 * Builds the server command that saves a sector scene. It packs the scene, the ids of removed
 * objects and a war camp flag into one payload. The command is tagged with the buildings analytics
 * category and initialised under the "SaveScene" path.
 */
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.SectorScene.Commands
{
    public class SaveSceneCmd : UserEditCmd<SaveSceneCmd.Input, Void>
    {
        public SaveSceneCmd(Scene scene, List<long> deletedObjects, bool isWarCamp = false)
        {
            EventCategory = EventCategory.Buildings;
            string path = "SaveScene";
            Input o = new Input
            {
                Scene = scene,
                DeletedObjectsIds = deletedObjects,
                IsWarcamp = isWarCamp
            };

            // The payload and path are passed to Init only after EventCategory has been assigned.
            Init(path, o);
        }

        #region Nested Classes

        /// <summary>
        /// Short JSON keys "s", "d" and "w" name the serialized fields, so they must stay in step
        /// with whatever reads this payload.
        /// </summary>
        public class Input
        {
            [JsonAttribute("s")] public Scene Scene;
            [JsonAttribute("d")] public List<long> DeletedObjectsIds;
            [JsonAttribute("w")] public bool IsWarcamp;
        }

        #endregion
    }
}
