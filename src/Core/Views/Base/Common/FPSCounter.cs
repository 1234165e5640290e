/*
 * Shows an on-screen FPS readout as a draggable IMGUI window. Update adds each frame's
 * instantaneous rate to a sum. A coroutine turns that sum into an average string every `frequency`
 * seconds, picks a tint and resets the sum. OnGUI draws the window at its stored place, optionally
 * measured from the right edge, with one label or six stacked labels.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Core.Views.Base.Common
{
[AddComponentMenu("Utilities/HUDFPS")]
public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// Lets the whole window area be used as a drag handle.
    /// </summary>
    public bool allowDrag = true;
    /// <summary>
    /// Seconds between FPS refreshes. WaitForSeconds uses scaled time, so a smaller timeScale
    /// stretches it.
    /// </summary>
    public float frequency = 0.5f;
	public float frequencyMemory = 1f;
    /// <summary>
    /// Digits after the point, clamped to 0–10 when formatting.
    /// </summary>
    public int nbDecimal = 1;
	public bool ShowMemory;
	public bool FromRightTopCorner;

	/// <summary>
	/// When FromRightTopCorner is set, x holds the distance from the right screen edge instead of
	/// the left position.
	/// </summary>
	Rect	startRect = new Rect (2, 2, 50, 20);
	float	accum;
	int		frames;
	Color	color = Color.white;
	string	sFPS = string.Empty;
	string	sTotalMemory = string.Empty;
	string	sUnityMemory = string.Empty;
	string	sMonoMemory = string.Empty;
	string	sObjectCount = string.Empty;
	string	sNet = string.Empty;
	GUIStyle style;

    public bool updateColor = true; // Do you want the color to change if the FPS gets low

	protected void Start()
    {
        StartCoroutine("FPS");
        ShowMemory = false;

		if (FromRightTopCorner) {
			// Adding the width stores x = 52, so the window's left edge starts 52 pixels from the
			// right edge and its whole 50-pixel width is on screen.
			startRect.x = startRect.x + startRect.width;
		}
    }

	protected void Update()
    {
        // Each frame adds timeScale / deltaTime. At timeScale 1 with three frames of 0.02 s, accum
        // is 150 and the average is 50.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

	protected IEnumerator FPS()
    {
        for(;;){

			// Update the FPS
			float fps = accum / frames;
			// "f" plus the clamped digit count builds the format. nbDecimal 1 gives "f1", showing
			// 50 as "50.0".
			sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));

			if (ShowMemory)
				sFPS += " fps";

			color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.red : Color.yellow);

            //Reset the accumulators
            accum = 0;
            frames = 0;

			yield return new WaitForSeconds (frequency);

        }
    }

	protected void OnGUI()
	{
		// Created here instead of in Start because GUI.skin can be read only inside OnGUI.
		if (style == null) {
			style = new GUIStyle (GUI.skin.label);
			style.normal.textColor = Color.white;
			style.alignment = TextAnchor.MiddleCenter;
		}

		//Update the background color
		GUI.color = updateColor ? color : Color.white;

		Rect rect = startRect;
		if (FromRightTopCorner) {
			// Converts the right-edge distance into a left position for this frame.
			rect = new Rect (Screen.width - startRect.x, startRect.y, startRect.width, startRect.height);
		}

		// GUI.Window returns the rect after any drag. The next lines turn x back into a right-edge
		// distance, so the window keeps its place on resize.
		startRect = GUI.Window (0, rect, DoMyWindow, "");
		if (FromRightTopCorner) {
			startRect.x = Screen.width - startRect.x;
		}
	}

	private void DoMyWindow(int windowID) {
		if (!ShowMemory) {
			
			GUI.Label (new Rect (0, 0, startRect.width, startRect.height), sFPS, style);

		} else {
			

			//Accomodate for memory labels
			float lineHeight = startRect.height / 6;

			//Render FPS
			GUI.Label (new Rect (0, 0, startRect.width, lineHeight), sFPS, style);

			GUI.Label (new Rect (0, 1 * lineHeight, startRect.width, lineHeight),
				sTotalMemory, style);

			GUI.Label (new Rect (0, 2 * lineHeight, startRect.width, lineHeight),
				sUnityMemory, style);

			GUI.Label (new Rect (0, 3 * lineHeight, startRect.width, lineHeight),
				sMonoMemory, style);

			GUI.Label (new Rect (0, 4 * lineHeight, startRect.width, lineHeight),
				sObjectCount, style);

			GUI.Label (new Rect (0, 5 * lineHeight, startRect.width, lineHeight),
				sNet, style);
		}

		if (allowDrag)
			GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
	}




}
}
