/*
 * Gives access to the user's drawings in two layers: a read-only base with lookups by type id, and
 * a subclass that adds drawings and counts parts up or down. Each drawing is a scene object whose
 * DrawingParts holds one count per part index. The mutators report every change through the
 * OnAdded and OnRemoved queues.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Technologies
{
    public abstract class DrawingWrapperReadOnly
    {
        public readonly UserEvent<SceneObject> OnAdded = new UserEvent<SceneObject>("Drawings.OnAdded");
        public readonly UserEvent<SceneObject> OnRemoved = new UserEvent<SceneObject>("Drawings.OnRemoved");

        protected readonly DrawingArchive Data;

        protected DrawingWrapperReadOnly(User user)
        {
            // Every lookup reads the archive taken from the user's game data.
            Data = UpdatableUtils.MustBeUpdatable(user.GameData.DrawingArchive);
        }

        public bool HasDrawingPart(DrawingPart part)
        {
            var sceneObject = GetDrawing(part.TypeId);
            // True only when the drawing exists and its count at that part index is above zero.
            return sceneObject != null && sceneObject.DrawingInfo.DrawingParts[part.Part] > 0;
        }

        public SceneObject GetDrawing(int typeId)
        {
            return Data.Drawings.FirstOrDefault(so => so.TypeId == typeId);
        }

        public bool HasCompleteDrawing(int typeId)
        {
            // A drawing counts as complete only at exactly level 1.
            return Data.Drawings.Any(drawing => drawing.TypeId == typeId && drawing.Level == 1);          
        }

        public SceneObject GetDrawingForTechnology(int typeId)
        {
            // The technology id is first mapped to its drawing id through StaticData.
            return Data.Drawings.FirstOrDefault(so => so.TypeId == StaticData.GetDrawingId(typeId));
        }
    }

    public class DrawingWrapper : DrawingWrapperReadOnly
    {
        public DrawingWrapper(User user) : base(user)
        {
        }

        public void AddDrawing(SceneObject drawing)
        {
            if (GetDrawing(drawing.TypeId) != null)
                throw new ClientLogicException(ErrorCode.Drawing_AlreadyExists, "Drawing is already added");

            Data.Drawings.Add(drawing);
        }

        public void AddDrawingPart(DrawingPart part)
        {
            var drawing = GetDrawing(part.TypeId);
            if (drawing == null)
            {
                // The first part of a type creates that type's drawing through the factory.
                drawing = SceneObjectFactory.MakeDrawing(part.TypeId);
                AddDrawing(drawing);
            }
                
            drawing.DrawingInfo.DrawingParts[part.Part]++;

            // OnAdded fires for every added part, not only when a new drawing is created.
            OnAdded.Enqueue(drawing);
        }
        public void RemoveDrawingPart(DrawingPart part)
        {
            var drawing = GetDrawing(part.TypeId);
            if (drawing == null)
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Drawing was not found");
            if (drawing.DrawingInfo.DrawingParts[part.Part] <= 0)
                throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Drawing part was not found");
            // Example: two adds of part 2 leave a count of 2, so two removes succeed and a third
            // throws Drawing_PartNotFound. The drawing stays in the list even when all its counts
            // reach zero.
            drawing.DrawingInfo.DrawingParts[part.Part]--;

            OnRemoved.Enqueue(drawing);
        }
    }
}
