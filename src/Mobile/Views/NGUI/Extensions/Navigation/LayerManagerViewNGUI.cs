/*
 * Sets up the NGUI side of screen layers. Init finds the scene's UIRoot and loads the camera
 * prefab, and both are cached in fields. InitLayer then turns a root object into a layer: it sets
 * its Unity layer, gives it a UIPanel with a global depth, and makes sure a UICamera child exists.
 * Add and InitGameObject attach content under a layer root. Init has to run first, because
 * MainRoot, GetMainRootSize and camera creation read the cached fields.
 */
using System;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;
using GetGameObjectChildComponenents = Assets.Core.Views.Base.Common.Navigation.GetGameObjectChildComponenents;

namespace Assets.Mobile.Views.NGUI.Extensions.Navigation
{
    public class LayerManagerViewNGUI :  ILayerManagerView
    {
        /// <summary>
        /// Resources path loaded in Init; TryCreateLayerCamera expects the prefab to carry a
        /// UICamera component.
        /// </summary>
        public const string PathCamera = "Prefabs/Controls/UICamera";

        private UIRoot _uiRoot;

        private GameObject _cameraPrefab;

        /// <summary>
        /// Stays at zero; GetInitialLayerOffset just returns it.
        /// </summary>
        private readonly Vector3 _initialLayerOffset = Vector3.zero;

        public GameObject MainRoot
        {
            get { return _uiRoot.gameObject; }
        }

        /// <summary>
        /// Init layer child(may contain NGUI widget or panel components)
        /// </summary>
        /// <param name="root">Layer root</param>
        /// <param name="obj">Inited child</param>
        /// <param name="depth">Layer  depth</param>
        public void InitGameObject(GameObject root, GameObject obj, int depth)
        {
            if (obj == null)
                return;

            // A widget takes precedence: it gets anchored and any UIPanel on the same object is
            // left untouched.
            var widget = obj.GetComponent<UIWidget>();
            if (widget != null)
            {
                // All four sides are anchored to root with offsets -1, 0, 1 and 0. Anchors are
                // then recomputed only on enable, not every frame.
                widget.SetAnchor(root, -1, 0, 1, 0);
                widget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
            }
            else
            {
                var panel = obj.GetComponent<UIPanel>();
                if (panel != null)
                {
                    panel.HasGlobalDedth = true;
                    panel.GlobalDepth = depth;
                }
            }
        }

        public GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth)
        {
            GameObject result;

            // A prefab yields a new instance, which is returned; a scene object is reparented and
            // returned as it is.
            if (isPrefab)
                result = parent.AddChildWithInit(target, null, true);
            else
            {
                parent.AddChildInstance(target, true, true);
                result = target;
            }

            // A negative depth skips widget anchoring and panel depth setup.
            if (depth >= 0)
                InitGameObject(parent, result, depth);

            return result;
        }

        public void Init()
        {
            _uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
            // On this early return _cameraPrefab stays null, so InitLayer cannot create layer
            // cameras later.
            if (_uiRoot == null || _uiRoot.gameObject == null)
                return;

            _cameraPrefab = Resources.Load<GameObject>(PathCamera);
        }

        public Camera InitLayer(GameObject root, string layerName, int depth)
        {
            // Configuring Layer
            var layerIndex = LayerMask.NameToLayer(layerName);
            // NameToLayer gives -1 for an undefined name, and the root then keeps its current
            // layer.
            if (layerIndex != -1)
                root.SetLayer(layerIndex);

            // Init UIPanel attachted to root
            var panel = root.GetComponent<UIPanel>() ??  root.AddComponent<UIPanel>();
            panel.HasGlobalDedth = true;
            panel.GlobalDepth = depth;

            // Creating UICamera component
            var cam = GetGameObjectChildComponenents.GetChildComponent<UICamera>(root);
            if (!cam)
                cam = TryCreateLayerCamera(root, layerName, _cameraPrefab);
            // Matching camera depth to layer depth makes higher layers draw over lower ones.
            if (cam)
                cam.cachedCamera.depth = depth;

            // Disable camera for special layers with 3D geometry
            var renderCamera = GetGameObjectChildComponenents.GetChildComponent<Camera>(root);
            // Any render camera without a CameraActivityController is disabled but still returned,
            // and the result may be null.
            if (renderCamera && renderCamera.gameObject.GetComponent<CameraActivityController>() == null)
                renderCamera.enabled = false;

            return renderCamera;
        }

        public Vector2 GetRootSize(GameObject layerRoot)
        {
            var root = layerRoot.GetComponent<UIPanel>();
            if (root == null)
            {
                Debug.LogError("Root is not UIPanel!");
                return Vector2.zero;
            }

            // NGUI orders corners bottom-left, top-left, top-right, bottom-right. Corners
            // (-400,-300), (-400,300), (400,300) give a size of 800x600.
            var corners = root.localCorners;
            var x = corners[2].x - corners[1].x;
            var y = corners[1].y-corners[0].y;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Depending from manual width and manual height
        /// </summary>
        public Vector2 GetMainRootSize()
        {
            // Returns the root's design resolution, not the real screen size.
            return new Vector2(_uiRoot.manualWidth, _uiRoot.manualHeight);
        }

        public Vector3 GetInitialLayerOffset()
        {
            return _initialLayerOffset;
        }


        private UICamera TryCreateLayerCamera(GameObject root, string name, GameObject camPrefab)
        {
            var layer = LayerMask.NameToLayer(name);
            var mask = LayerMask.GetMask(name);

            // An unknown layer name or a missing prefab both give null, and no object is created.
            if (layer == -1 || camPrefab == null)
                return null;

            var newCameraObject = UnityEngine.Object.Instantiate(camPrefab);
            if (!newCameraObject)
                return null;

            // A layer named "Popups" yields an object named "PopupsCamera".
            newCameraObject.name = string.Format("{0}Camera", name);

            var layerUiCam = newCameraObject.GetComponent<UICamera>();
            // The camera both renders and takes input events only for this one layer.
            layerUiCam.cachedCamera.cullingMask = mask;
            layerUiCam.eventReceiverMask = mask;

            newCameraObject.layer = layer;
            newCameraObject.transform.parent = root.transform;

            // Assigning transform.parent keeps world scale, so the local scale is reset
            // afterwards.
            layerUiCam.transform.localScale = Vector3.one;

            return layerUiCam;
        }
    }
}
