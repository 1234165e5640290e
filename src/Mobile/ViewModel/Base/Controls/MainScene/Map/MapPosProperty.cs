/*
 * Observable map position property that stores its coordinates in a MapPosStruct. A null MapPos
 * sets the default struct, change detection compares only X and Y, and GetPos returns a new MapPos
 * on each call.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
    public class MapPosProperty : Property<MapPosStruct> {

        public bool Set(MapPos value) {
            return value == null ? Set(new MapPosStruct()) : Set(new MapPosStruct(value.X, value.Y));
        }

        public override bool IsValueDifferent(MapPosStruct value) {
            return Value.X != value.X || Value.Y != value.Y;
        }

        public MapPos GetPos() {
            return new MapPos {
                X = Value.X,
                Y = Value.Y,
            };
        }
    }
}
