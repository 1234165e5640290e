using UnityEngine;
using System.Collections;

namespace Assets.Core.Dependencies
{
	/*
	attach this to an empty GameObject
	*/
	
	[AddComponentMenu("Utilities/HUDFPS")]
	public class FPSCounter : MonoBehaviour
	{
		public bool updateColor = true; // Do you want the color to change if the FPS gets low
		public bool allowDrag = true; // Do you want to allow the dragging of the FPS Window
		public float frequency = 0.5f; // The update frequency of the fps
		public int nbDecimal = 1; // How many decimal do you want to display
		public float frequencyMemory = 1.0f;  // The update frequency of the memory
		
		private string sFPS = string.Empty, sTotalMemory = string.Empty, sUnityMemory = string.Empty, sMonoMemory = string.Empty, sObjectCount = string.Empty, sNet = string.Empty;  // The fps formatted into a string.
		private Color color = Color.white; // The color of the GUI, depending of the FPS ( R < 10, Y < 30, G >= 30 )
		private Rect startRect = new Rect( 2, 2, 50, 20 ); // The rect the window is initially displayed at.
		public bool ShowMemory;
		public bool FromRightTopCorner;
		
		private float accum = 0f; // FPS accumulated over the interval
		private int frames = 0; // Frames drawn over the interval
		private GUIStyle style; // GUIStyle for the FPS
		
		// Use this for initialization
		protected void Start()
		{
			// Started by name, so the coroutine method must keep the name FPS.
			StartCoroutine( "FPS" );
			ShowMemory = false;
			if(FromRightTopCorner)
			{
				startRect.x = Screen.width - startRect.x - startRect.width;
			}
		}
		
		// Update is called once per frame
		protected void Update()
		{
			// Adds this frame's instantaneous rate, scaled by timeScale, so the reading is the
			// mean of per-frame rates. Frames of 0.01 s and 0.03 s give (100 + 33.3) / 2 = 66.7,
			// not 2 / 0.04 = 50. With timeScale 0 it reads 0.
			accum += Time.timeScale / Time.deltaTime;
			++frames;
		}
		
		// Coroutine to update the FPS periodically.
		protected IEnumerator FPS()
		{
			// Infinite loop executed every "frequency" secondes.
			while( true )
			{
				// Update the FPS
				float fps = accum / frames;
				// Decimals are clamped to 0..10. An nbDecimal of 1 gives the format "f1", so a
				// reading shows as, say, "59.7".
				sFPS = fps.ToString( "f" + Mathf.Clamp( nbDecimal, 0, 10 ) );
				if(ShowMemory)
				{
					sFPS += " fps";
				}
				//Update the color
				color = ( fps >= 30 ) ? Color.green : ( ( fps > 10 ) ? Color.yellow : Color.red );
				
				// Reset so each reading covers only the last interval.
				accum = 0.0f;
				frames = 0;
				
				// WaitForSeconds uses scaled time, so the display stops updating while timeScale
				// is 0.
				yield return new WaitForSeconds( frequency );
			}
		}
		
		
		protected void OnGUI()
		{
			//Copy the default label skin, change the color and the alignement
			if( style == null )
			{
				// Built here rather than in Start because GUI.skin can only be read inside OnGUI.
				style = new GUIStyle( GUI.skin.label );
				style.normal.textColor = Color.white;
				style.alignment = TextAnchor.MiddleCenter;
			}
			
			GUI.color = updateColor ? color : Color.white;
			
			// The window below uses id 0; another GUI.Window with id 0 would share its state.
			Rect rect = startRect;
			// Draw the window
			startRect = GUI.Window( 0, rect, DoMyWindow, string.Empty );
		}
		
		/// <summary>
		/// Does my window.
		/// </summary>
		private void DoMyWindow( int windowID )
		{
			if(!ShowMemory)
			{
				GUI.Label( new Rect( 0, 0, startRect.width, startRect.height ), sFPS , style );
			}
			else
			{
				// Six equal rows. The default height of 20 gives rows of about 3.3 pixels.
				float rowHeight = startRect.height / 6;
				GUI.Label( new Rect( 0, 0, startRect.width, rowHeight ), sFPS , style );
				GUI.Label( new Rect( 0, rowHeight, startRect.width, rowHeight ), sTotalMemory, style );
				GUI.Label( new Rect( 0, 2*rowHeight, startRect.width, rowHeight ), sUnityMemory, style );
				GUI.Label( new Rect( 0, 3*rowHeight, startRect.width, rowHeight ), sMonoMemory, style );
				GUI.Label( new Rect( 0, 4*rowHeight, startRect.width, rowHeight ), sObjectCount, style );
				GUI.Label( new Rect( 0, 5*rowHeight, startRect.width, rowHeight ), sNet, style );
			}
			
			
			// The drag area is the whole screen rect, so any point inside the window starts a
			// drag.
			if( allowDrag ) GUI.DragWindow( new Rect( 0, 0, Screen.width, Screen.height ) );
		}
	}
}
