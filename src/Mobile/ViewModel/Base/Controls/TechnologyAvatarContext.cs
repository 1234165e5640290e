/*
 * Holds a technology id and level for an avatar view, and Set writes both values as given, without
 * range checks.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;

    public class TechnologyAvatarContext : SimpleContext
    {
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TechId = new IntProperty();

        public TechnologyAvatarContext()
        {            
        }

        public void Set(int techId, int techLevel)
        {
            TechId.Set(techId);
            Level.Set(techLevel);
        }
    }
}
