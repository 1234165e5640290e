/*
 * Holds the data a character view binds to: the character id, whether it is shown as a portrait,
 * and a trigger property for resetting the camera.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class CharacterContext : SimpleContext
    {
        public readonly IntProperty CharacterId = new IntProperty();
        public readonly BoolProperty IsPortraitView = new BoolProperty();
        public readonly TriggerProperty ResetCameraTrigger = new TriggerProperty();

        public CharacterContext()
        {
        }

        /// <summary>
        /// Only the id and the view mode are written; the camera trigger is not touched.
        /// </summary>
        public void Set(int characterId, bool isPortraitView)
        {
            CharacterId.Set(characterId);
            IsPortraitView.Set(isPortraitView);
        }
    }
}
