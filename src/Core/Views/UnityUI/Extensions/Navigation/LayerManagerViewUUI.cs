/*
 * Unity UI implementation of ILayerManagerView. Init locates the scene's LayerManagerRoot and
 * loads the camera prefab from Resources; later calls add objects to layers, give each layer a
 * Unity layer and camera, and report sizes. MainRoot, GetMainRootSize and GetInitialLayerOffset
 * read the found root, so Init has to run first and find one. InitLayer reuses a camera already
 * under the layer root or instantiates the prefab, sets its depth, and leaves it disabled unless
 * it carries a CameraActivityController.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;
using GetGameObjectChildComponenents = Assets.Core.Views.Base.Common.Navigation.GetGameObjectChildComponenents;

namespace Assets.Core.Views.UnityUI.Extensions.Navigation
{
    public class LayerManagerViewUUI : ILayerManagerView
    {
        public const string PathCamera = "Prefabs/Controls/UICamera";

        private LayerManagerRoot _layersRoot;
        private GameObject _cameraPrefab;

        public GameObject MainRoot
        {
            get { return _layersRoot.gameObject; }
        }

        public void InitGameObject(GameObject root, GameObject obj, int depth)
        {
            if (obj == null)
            {
                return;
            }
            var canvas = obj.GetComponent<Canvas>();
            if (canvas != null)
            {
                SetCanvasOrder(canvas, depth);
            }
        }

        public GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth)
        {
            GameObject result;
            if (isPrefab)
            {
                result = parent.AddChildWithInit(target);
            }
            else
            {
                parent.AddChildInstance(target);
                result = target;
            }
            // A negative depth adds the object without the canvas initialisation.
            if(depth >= 0)
                InitGameObject(parent, result, depth);
            return result;
        }

        public void Init()
        {
            _layersRoot = Object.FindObjectOfType<LayerManagerRoot>();
            // With no root present the camera prefab is not loaded either, so InitLayer cannot
            // create cameras.
            if(_layersRoot == null || _layersRoot.gameObject == null)
                return;
            _cameraPrefab = Resources.Load<GameObject>(PathCamera);
        }

        public Camera InitLayer(GameObject root, string layerName, int depth)
        {
            var layer = LayerMask.NameToLayer(layerName);
            // NameToLayer returns -1 for a name not defined among the project's layers; the root
            // then keeps its current layer.
            if (layer != -1)
            {
                root.SetLayer(layer);
            }

            var camera = GetGameObjectChildComponenents.GetChildComponent<Camera>(root);
            if (!camera)
            {
                camera = TryCreateLayerCamera(root, layerName, _cameraPrefab);
            }
            if (camera)
            {
                camera.depth = depth;
            }

            if (camera && !camera.gameObject.GetComponent<CameraActivityController>())
            {
                camera.enabled = false;
            }
            return camera;
        }
        
        public Vector2 GetRootSize(GameObject layerRoot)
        {
            var canvas = layerRoot.GetComponentInChildren<Canvas>();

            // Without a canvas under the layer root, the size falls back to the reference
            // resolution; with one, it is the canvas's pixel size.
            if (canvas == null)
            {
                return GetMainRootSize();
            }

            var pixelRect = canvas.pixelRect;
            return new Vector2(pixelRect.width, pixelRect.height);
        }

        public Vector2 GetMainRootSize()
        {
            return _layersRoot.ReferenceResolution;
        }

        public Vector3 GetInitialLayerOffset()
        {
            return _layersRoot.InitialLayerOffset;
        }

        private static void SetCanvasOrder(Canvas canvas, int order)
        {
        }

        private Camera TryCreateLayerCamera(GameObject root, string name, GameObject camPrefab)
        {
            var layer = LayerMask.NameToLayer(name);
            // The culling mask holds only this one layer, so the camera renders just the objects
            // on that layer.
            var mask = LayerMask.GetMask(name);
            if (layer == -1 || camPrefab == null)
            {
                return null;
            }

            var cameraObj = Object.Instantiate(camPrefab);

            if (!cameraObj)
            {
                return null;
            }

            cameraObj.name = string.Format("{0}Camera", name);
            var cam = cameraObj.GetComponent<Camera>();
            cam.cullingMask = mask;
            cameraObj.layer = layer;

            // Setting the parent through the transform keeps the world position, so the local
            // position and scale are reset afterwards to sit at the root's origin.
            cameraObj.transform.parent = root.transform;
            cameraObj.transform.localPosition = Vector3.zero;
            cam.transform.localScale = Vector3.one;

            return cam;
        }
    }
}
