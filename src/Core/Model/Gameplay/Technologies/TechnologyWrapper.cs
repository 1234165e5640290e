/*
 * Mutating side of the read-only technology view: it adds or removes researched technologies in
 * the user's technology center. After each change it enqueues the affected object on OnChanged.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Technologies
{
    public class TechnologyWrapper : TechnologyWrapperReadOnly
    {
        public TechnologyWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        public void Add(SceneObject technology)
        {
            Data.ReasearchedTechnologies.Add(technology);
            OnChanged.Enqueue(technology);
        }

        public void Remove(SceneObject technology)
        {
            // Drops every entry with the same type id, not just the passed instance, and the event
            // carries the argument.
            Data.ReasearchedTechnologies.RemoveAll(t => t.TypeId == technology.TypeId);
            OnChanged.Enqueue(technology);
        }
    }
}
