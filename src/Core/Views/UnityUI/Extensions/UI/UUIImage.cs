/*
 * An Image whose mesh can be mirrored horizontally, vertically or both after the base Image builds
 * it. OnPopulateMesh reads each vertex, flips it when a flip type other than None is set, passes
 * it to the overridable ProcessVertex hook and writes it back. SetFlip stores the flip and marks
 * the vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUIImage : Image
    {
        [SerializeField]
        protected FliType _flipType;

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            base.OnPopulateMesh(toFill);

            var vertex = new UIVertex();
            for (var i = 0; i < toFill.currentVertCount; i++)
            {
                toFill.PopulateUIVertex(ref vertex, i);

                if(_flipType != FliType.None)
                    Flip(ref vertex);

                ProcessVertex(ref vertex);
                toFill.SetUIVertex(vertex, i);
            }
        }

        protected virtual void Flip(ref UIVertex vert)
        {
            float horizontalOffset, verticalOffset;
            // Offsets mirror around the rect's center rather than the pivot: with pivot x 0 and
            // width 100 the offset is -100, so a vertex at x 10 moves to 90; with pivot 0.5 the
            // offset is 0 and x is simply negated.
            horizontalOffset = (rectTransform.pivot.x - 0.5f) * rectTransform.rect.width * 2;
            verticalOffset = (rectTransform.pivot.y - 0.5f) * rectTransform.rect.height * 2;

            switch (_flipType)
            {
                case FliType.Horizontal:
                    vert.position = new Vector3
                    {
                        x = -vert.position.x - horizontalOffset,
                        y = vert.position.y,
                        z = vert.position.z,
                    };
                    break;
                case FliType.Vertical:
                    vert.position = new Vector3
                    {
                        x = vert.position.x,
                        y = -vert.position.y - verticalOffset,
                        z = vert.position.z,
                    };
                    break;
                case FliType.Both:
                    vert.position = new Vector3
                    {
                        x = -vert.position.x - horizontalOffset,
                        y = -vert.position.y - verticalOffset,
                        z = vert.position.z,
                    };
                    break;
            }
        }

        /// <summary>
        /// Empty by default; subclasses can alter each vertex here after flipping.
        /// </summary>
        protected virtual void ProcessVertex(ref UIVertex vert)
        {
            
        }

        public void SetFlip(FliType fliType)
        {
            // An unchanged value returns early so the mesh is not rebuilt needlessly.
            if (_flipType == fliType) return;
            _flipType = fliType;
            SetVerticesDirty();
        }

        public FliType GetFlip()
        {
            return _flipType;
        }
    }
}
