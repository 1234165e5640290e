using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using System.Reflection;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
    /// <summary>
    /// Building picture that shows animated content from a bundle or Resources when it is
    /// available, and a static sprite otherwise.
    /// </summary>
    public class SectorBuildingImage : SectorSlotImage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool DisableContent;

        private GameObject _content;
        private UIWidget _contentWidget;
        private IDepthProperty _depthedContent;
        private IBuildingAnimationStateSetter _animStateSetter;
        private int _contentDepth;

        private string _loadingTargetName;
        private string _targetName;
        private string _targetPath;

        public bool IsContentShowing { get { return _content != null && _content.activeSelf; } }

        public override int Depth
        {
            // While content is shown, the content depth is reported instead of the static sprite's
            // depth.
            get { return IsContentShowing ? _contentDepth : base.Depth; }
            set
            {
                // Setting the depth to its current value does nothing, which avoids walking the
                // content's widgets again.
                if (_contentDepth == value)
                {
                    return;
                }
                _contentDepth = value;
                UpdateDepth();
            }
        }

        public override void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            base.SetState(state);

            // Nothing happens until Set has supplied a target name.
            if (string.IsNullOrEmpty(_targetName))
            {
                return;
            }

            // A null path or DisableContent forces the static sprite. A bundle load that has
            // started but not finished also gives false here.
            var isShowContent = _targetPath == null || DisableContent ? false : TryLoadContent(_targetName, _targetPath);
            if (!isShowContent)
            {
                // Broken buildings use the sprite named after the target with an "_b" suffix.
                var staticSprName = state != SectorBuildingInfoContext.BuildingState.Broken ? _targetName : string.Format("{0}_b", _targetName);
                SetStaticSprite(staticSprName);
            }
            else
            {
                UpdateAnimState();
            }

            UpdateContentState(isShowContent);
        }

        protected void UpdateAnimState(bool force = false)
        {
            // Skips the call when there is no animation setter or the state is None.
            if (_animStateSetter== null || State == SectorBuildingInfoContext.BuildingState.None)
            {
                return;
            }

            if (force)
            {
                _animStateSetter.SetState(State);
            }
            else
            {
                // Deferred by default. The forced path is used right after the content is created,
                // so the first frame shows the correct state.
                _animStateSetter.SetStateDeferred(State);
            }
        }

        public override void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "")
        {
            _targetName = targetName;
            _targetPath = targetPath;
            SetState(state);
        }

        public void UpdateContentState(bool contentEnabled)
        {
            StaticSprite.enabled = !contentEnabled;

            // The click collider follows whichever visual is shown. With no content widget, the
            // collider is left unchanged.
            var coliderTarget = !contentEnabled ? StaticSprite : _contentWidget;
            if (coliderTarget != null)
            {
                SetClickColliderDimensions(coliderTarget);
            }

            if (IsContentShowing != contentEnabled && _content != null)
            {
                _content.SetActive(contentEnabled);
            }
        }

        private bool TryLoadContent(string targetName, string path)
        {
            // If the same content is already shown, it is kept as it is and not rebuilt.
            if (IsContentShowing && _content.name == targetName)
            {
                return true;
            }

            var contentTemplate = GetContentTemplate(targetName, path);
            if(contentTemplate == null)
            {
                // Old content is removed before the async load, so the result is true only if the
                // bundle callback ran synchronously and created the content.
                RemoveContent();
                TryLoadBundleForContent(targetName);
                return _content != null;
            }
            
            LoadContent(contentTemplate, targetName);
            return true;
        }

        private void LoadContent(GameObject contentTemplate, string targetName)
        {
            RemoveContent();
            if (!contentTemplate)
            {
                return;
            }

            // The clone is renamed to targetName so the reuse check in TryLoadContent can find it
            // by name.
            _content = NGUITools.AddChild(gameObject, contentTemplate);
            _depthedContent = _content.GetComponent(typeof(IDepthProperty)) as IDepthProperty;
            _contentWidget = _content.GetComponent<UIWidget>();
            _content.name = targetName;

            _animStateSetter = _content.GetComponent(typeof(IBuildingAnimationStateSetter)) as IBuildingAnimationStateSetter;
            // Depth and animation are applied at once because a new clone has none of the current
            // settings.
            UpdateDepth();
            UpdateAnimState(true);
        }

        private GameObject GetContentTemplate(string targetName, string path)
        {
            // The bundle takes precedence. Resources is looked up by concatenating the path and
            // name, so the path must end with a separator.
            return GetContentTemplateFromBundle(targetName) ?? Resources.Load<GameObject>(path + targetName);
        }

        private GameObject GetContentTemplateFromBundle(string targetName)
        {
            return AppView.Bundles.GetGameObject(targetName);
        }
        
        private void TryLoadBundleForContent(string contentName)
        {
            // Returns early if the same name is already loading, so repeated state changes start
            // only one load.
            if (contentName == null || _loadingTargetName == contentName || !AppView.Bundles.CanGetBundleForGameObject(contentName))
            {
                return;
            }
            _loadingTargetName = contentName;
            Log.InfoFormat("SectorBuildingImage: Starting load content = {0}", _loadingTargetName);
            var go = AppView.Bundles.GetOrWaitGameObject(contentName, false, obj => OnBundleObjectLoaded(obj, contentName));
            // GetOrWaitGameObject may already hold the object. In that case the callback is
            // invoked here directly.
            if (go)
            {
                OnObjectLoaded(go);
            }
        }

        private void OnBundleObjectLoaded(GameObject obj, string contentName)
        {
            // Only the load that is still pending for the current target is applied.
            if (_loadingTargetName != contentName)
            {
                return;
            }
            if (contentName != _targetName)
            {
                _loadingTargetName = null;
                return;
            }
            OnObjectLoaded(obj);
        }

        private void OnObjectLoaded(GameObject obj)
        {
            // A null loading name means the load was already handled, so a late or second callback
            // is ignored.
            if (_loadingTargetName == null)
            {
                return;
            }
            Log.InfoFormat("SectorBuildingImage: Content {0} has been loaded", _loadingTargetName);
            LoadContent(obj, _loadingTargetName);

            if (_content != null)
            {
                // Loaded content is shown at once, without waiting for the next SetState.
                UpdateContentState(true);
            }
            _loadingTargetName = null;
        }

        private void UpdateDepth()
        {
            if (!IsContentShowing)
            {
                // Without content, the depth is stored on the static sprite through the base
                // class.
                base.Depth = _contentDepth;
                return;
            }

            if (_depthedContent != null)
            {
                // Content that manages its own depth gets only the value. Otherwise the root
                // widget takes the depth and its children are stacked from one above it.
                _depthedContent.Depth = _contentDepth;
                return;
            }

            if (_contentWidget != null)
            {
                SectorBuildingDepthManager.SetDepthToWidget(_contentWidget, _contentDepth);
            }
            SectorBuildingDepthManager.SetChildrenDepth(_content.transform, _contentDepth, 1);
        }

        private void RemoveContent()
        {
            if (_content != null)
            {
                Destroy(_content);
            }
            // References are cleared even when no content exists, so nothing points at a destroyed
            // object.
            _depthedContent = null;
            _contentWidget = null;
            _content = null;
        }

        /// <summary>
        /// Applies to every sprite under this image, covering both the static sprite and the
        /// animated content.
        /// </summary>
        public override void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            var targets = GetComponentsInChildren<UIBasicSprite>();

            if (targets.Length > 0)
            {
                foreach (var target in targets)
                {
                    SetHsv(target, from, to, curve, duration);
                }
            }
        }

        public override void ResetHsv()
        {
            var targets = GetComponentsInChildren<UIBasicSprite>();

            if (targets.Length > 0)
            {
                foreach (var target in targets)
                {
                    ResetHsv(target);
                }
            }
        }
    }
}
