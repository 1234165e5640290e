/*
 * Keeps a counter for each part of a drawing. PartsCollected counts the positive entries, and
 * IsCollected requires every entry to be nonzero. Utilize lowers every counter by one and
 * UndoUtilize raises each by one, so each call reverses the other.
 */
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class DrawingObjInfo : IUpdatable<DrawingObjInfo>
    {        
        [Json.Json("p")]
        public int[] DrawingParts;
        public int PartsCollected
        {
            get
            {
                var res = 0;
                for (int i = 0; i < DrawingParts.Length; i++)
                {
                    if (DrawingParts[i] > 0)
                    {
                        res++;
                    }                    
                }
                return res;
            }
        }

        public bool IsCollected
        {
            get
            {
                // An empty array yields true, because All over no elements is true.
                return DrawingParts.All(t => t != 0);
            }
        }
        
        public void Utilize()
        {
            for (int i = 0; i < DrawingParts.Length; i++)
            {
                DrawingParts[i]--;
            }
        }

        public void UndoUtilize()
        {
            for (int i = 0; i < DrawingParts.Length; i++)
            {
                DrawingParts[i] ++;
            }
        }

        public void Update(UserEditGuard user, DrawingObjInfo other)
        {
            // Takes the other instance's array reference, so later Utilize calls affect both
            // instances.
            DrawingParts = other.DrawingParts;
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(DrawingParts);
        }
    }
}
