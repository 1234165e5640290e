/*
 * Each frame, sets an orthographic camera's size to half its viewport height in pixels, scaled by
 * the transform's world Y scale.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Orthographic Camera"), ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class UIOrthoCamera : MonoBehaviour
{
    private Camera mCam;
    private Transform mTrans;

    private void Start()
    {
        this.mCam = base.GetComponent<Camera>();
        this.mTrans = base.transform;
        this.mCam.orthographic = true;
    }

    private void Update()
    {
        float y = this.mCam.rect.yMin * Screen.height;
        float yMax = this.mCam.rect.yMax * Screen.height;
        // For example, a rect from 0 to 1 on a 768-pixel screen at scale 1 gives (768 - 0) * 0.5 *
        // 1 = 384.
        float orthographicSize = ((yMax - y) * 0.5f) * this.mTrans.lossyScale.y;
        if (!Mathf.Approximately(this.mCam.orthographicSize, orthographicSize))
        {
            this.mCam.orthographicSize = orthographicSize;
        }
    }
}
