/*
 * Makes a RectTransform follow a UUIDragCamera: each move event it raises sets the rect's x and y,
 * while z comes from DepthProvider. Awake runs before OnEnable, checks both references and caches
 * the rect.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
    public class UUIDragCameraLinkedRect : MonoBehaviour
    {
        public UUIDragCamera  Camera;
        public Transform      DepthProvider;

        private RectTransform _currentRectTransform;
        
        protected void Awake()
        {
            if (!Camera)
            {
                throw new System.NullReferenceException("UUIDragCameraLinkedRect. UUIDragCamera missing.");
            }

            if (!DepthProvider)
            {
                throw new System.NullReferenceException("UUIDragCameraLinkedRect. Transform for DepthProvider missing.");
            }
            
            _currentRectTransform = GetComponent<RectTransform>();
        }

        protected void Start()
        {
            // Places the rect at x 0 and y 0 before any move event arrives.
            ProcessPosition(Vector3.zero);
        }

        protected void OnEnable()
        {
            Camera.OnMoveEvent += ProcessPosition;
        }

        protected void OnDisable()
        {
            Camera.OnMoveEvent -= ProcessPosition;
        }

        void ProcessPosition(Vector3 position)
        {
            // The event's z is dropped, so (3, 4, 9) with depth z 5 gives (3, 4, 5).
            _currentRectTransform.position = new Vector3(position.x, position.y, DepthProvider.position.z);
        }
    }
}
