/*
 * Observable map rectangle property that stores four corner coordinates in a MapRectStruct. Set
 * copies X1, X2, Y1 and Y2 from a MapRect, which is dereferenced and so must not be null. A change
 * is reported only when any coordinate differs. GetRect and AddArea both build new MapRect
 * objects; AddArea passes the current value through MapRectStruct.AddArea and does not set the
 * property.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
    public class MapRectProperty : Property<MapRectStruct> {
        public bool Set(MapRect value) {
            return Set(new MapRectStruct {
                X1 = value.X1,
                X2 = value.X2,
                Y1 = value.Y1,
                Y2 = value.Y2,
            });
        }
        public override bool IsValueDifferent(MapRectStruct value) {
            return Value.X1 != value.X1 || Value.X2 != value.X2 || Value.Y1 != value.Y1 || Value.Y2 != value.Y2;
        }

        public MapRect GetRect() {
            return GetRect(Value);
        }
        public MapRect AddArea(int width) {
            return GetRect(MapRectStruct.AddArea(Value, width));
        }

        private static MapRect GetRect(MapRectStruct value) {
            return new MapRect {
                X1 = value.X1,
                X2 = value.X2,
                Y1 = value.Y1,
                Y2 = value.Y2,
            };
        }
    }
}
