/*
 * Resizes a target NGUI widget whenever the target or a parent widget changes. With
 * FitKeepProportions it keeps the target's own aspect ratio; any other strategy copies the parent
 * size. OnEnable subscribes to both widgets' onChange events and runs one pass at once, and
 * OnDisable removes those handlers. TargetOnChange stores the target's current width/height ratio
 * and then calls ParentChanged, which computes the new size and applies it with SetDimensions.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.UI
{
    public class WidgetSizeController : MonoBehaviour
    {
        public ResizeTypeEnum ResizeStrategy;

        public UIWidget Parent;
        public UIWidget Target;

        protected float OriginalRatio;

        public void ForceUpdateSize()
        {
            TargetOnChange();
        }

        protected virtual void Awake()
        {

            if (Target != null)
            {
                // Removes any handler already attached before OnEnable adds it, so one change does
                // not call the handler twice.
                Target.onChange -= TargetOnChange;
            }

            if (Target == null)
            {
                Target = FindTarget();
            }
        }

        protected void OnEnable()
        {
            if (Target)
            {
                Target.onChange += TargetOnChange;
            }

            if (Parent)
            {
                Parent.onChange += ParentChanged;
            }


            TargetOnChange();

        }

        protected void OnDisable()
        {
            if (Target)
            {
                Target.onChange -= TargetOnChange;
            }

            if (Parent)
            {
                Parent.onChange -= ParentChanged;
            }

        }

        protected virtual UIWidget FindTarget()
        {
            return GetComponent<UIWidget>();
        }

        protected virtual void TargetOnChange()
        {
            // Float division, so a zero height gives infinity or NaN instead of throwing. Because
            // this runs before each resize, the ratio comes from the target's size at the time of
            // the change.
            OriginalRatio = (float)Target.width / Target.height;
            ParentChanged();
        }

        protected virtual void ParentChanged()
        {
            // Skips the resize while this component is disabled or either widget is missing.
            if (!enabled || !Parent || !Target) return;
            var parentSize = Parent.localSize;
            var parentRatio = parentSize.x / parentSize.y;
            var targetSize = new Vector2();


            switch (ResizeStrategy)
            {
                case (ResizeTypeEnum.FitKeepProportions):


                    // Fits the target inside the parent. Example: a 200x100 target (ratio 2) in a
                    // 300x300 parent (ratio 1) fails 2 <= 1, so it becomes 300x150.
                    if (OriginalRatio >= 1)
                    {
                        if (OriginalRatio <= parentRatio)
                        {
                            targetSize.y = parentSize.y;
                            targetSize.x = parentSize.y*OriginalRatio;

                        }
                        else
                        {
                            targetSize.x = parentSize.x;
                            targetSize.y = parentSize.x/OriginalRatio;
                        }
                    }
                    else
                    {
                        // Portrait branch. Example: ratio 0.5 in a 300x300 parent fails 0.5 >= 1,
                        // so height is 300 and width is 150.
                        if (OriginalRatio >= parentRatio)
                        {
                            targetSize.x = parentSize.x;
                            targetSize.y = parentSize.x/OriginalRatio;

                        }
                        else
                        {
                            targetSize.y = parentSize.y;
                            targetSize.x = parentSize.y*OriginalRatio;
                        }
                    }


                    break;
                default:
                    targetSize = parentSize;
                    break;
            }

            // The int casts truncate, so a computed 150.7 becomes 150.
            Target.SetDimensions((int)targetSize.x, (int)targetSize.y);
        }

        public enum ResizeTypeEnum
        {
            FitKeepProportions,

        }
    }
}
