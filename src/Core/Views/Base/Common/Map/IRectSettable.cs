/*
 * Receives a MapRectStruct through SetMapRect.
 */
using Assets.Core.Model.Gameplay.Map;

namespace Assets.Core.Views.Base.Common.Map
{
    public interface IRectSettable
    {
        void SetMapRect(MapRectStruct rect);
    }
}
