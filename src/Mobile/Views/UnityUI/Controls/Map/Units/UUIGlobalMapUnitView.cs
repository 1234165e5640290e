/*
 * Shows one moving unit on the global map, placed on the line between its start and target cells.
 * Bind subscribes to the context's static and dynamic state, its info request and camera presses,
 * then applies the current state at once. Static changes pick the unit model and centre the view.
 * Dynamic changes redraw the route line, the progress endpoints, the model's facing and the
 * colours. Clicking the unit opens its menu and can force the route line on, and a camera press
 * hides it again; _forceShowLine and _isLineSetup carry this between calls.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.UI;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map.Units
{
	public class UUIGlobalMapUnitView : UUIGlobalMapItemView<BaseGlobalMapUnitContext>
	{
		public LinesRenderer Linesrender;
		public ColorList ColorList;
		public PositionProgressBar PositionProgress;
		public GameObject[] Units;
		public Renderer[] ColoringObjects;

		public float UnitsHeight = 10f;
		public int MaxLineOffset = 3;
		public int MaxHeightOffset = 5;

		private GameObject _currentUnit;

		private bool _forceShowLine;
		private bool _isLineSetup;

		/// <summary>
		/// The handlers only fire on later changes, so OnChange applies the current state straight
		/// away.
		/// </summary>
		protected override void Bind()
		{
			if (Context == null)
			{
				Debug.LogWarning("GlobalMapUnitBinding.Bind - context is null");
				return;
			}

			Context.CurrentStaticState.OnChange += OnStaticStateChange;
			Context.CurrentDynamicState.OnChange += OnDynamicStateChange;
			Context.ShowInfo += ShowInfo;
			Controller.DraggableCamera.OnCameraPressed += CameraPress;

			OnChange();
		}

		/// <summary>
		/// Removes exactly the four subscriptions that Bind added, so a rebind does not stack
		/// handlers.
		/// </summary>
		protected override void Unbind()
		{
			if (Context == null)
			{
				return;
			}

			Context.CurrentStaticState.OnChange -= OnStaticStateChange;
			Context.CurrentDynamicState.OnChange -= OnDynamicStateChange;
			Context.ShowInfo -= ShowInfo;
			Controller.DraggableCamera.OnCameraPressed -= CameraPress;
		}

		protected override void UpdatePosition(MapPosStruct pos)
		{
		}

		protected override void UpdatePosition(MapPosStruct pos, int cellSize)
		{
		}

		private void OnChange()
		{
			OnStaticStateChange();
			OnDynamicStateChange();
		}

		/// <summary>
		/// Both endpoints get an offset seeded with UnitId, so a unit keeps the same shifted route
		/// while units on the same cells spread apart. Main sits at the midpoint, lifted to
		/// UnitsHeight.
		/// </summary>
		private void OnStaticStateChange()
		{
			if (Context == null || Context.CurrentStaticState.Value == null)
			{
				return;
			}

			BaseGlobalMapUnitContext.UnitStaticState staticState = Context.CurrentStaticState.Value;

			Vector3 fromPos = GetRealPositionWithOffset(staticState.FromMapPos, (int)Context.UnitId);
			Vector3 toPos = GetRealPositionWithOffset(staticState.ToMapPos, (int)Context.UnitId);

			SelectUnit(Context.OwnerUserId, Context.UnitId);
			Main.localPosition = GetMiddlePosition(fromPos, toPos);
		}

		/// <summary>
		/// Clearing _isLineSetup first means a later click rebuilds the line from the new positions
		/// instead of reusing the old one.
		/// </summary>
		private void OnDynamicStateChange()
		{
			if (Context == null || Context.CurrentStaticState.Value == null || Context.CurrentDynamicState.Value == null)
			{
				return;
			}

			_isLineSetup = false;

			bool forward = Context.CurrentDynamicState.Value.IsForwardDirection;
			bool inversing = Context.CurrentDynamicState.Value.IsInversingDirection;

			BaseGlobalMapUnitContext.UnitStaticState staticState = Context.CurrentStaticState.Value;
			MapPosStruct fromMapPos = staticState.FromMapPos;
			MapPosStruct toMapPos = staticState.ToMapPos;

			Vector3 fromPos = GetRealPositionWithOffset(fromMapPos, (int)Context.UnitId);
			Vector3 toPos = GetRealPositionWithOffset(toMapPos, (int)Context.UnitId);

			float lineAngle = GetLineAngle(fromPos, toPos);

			if (staticState.IsShowLine || _forceShowLine)
			{
				SetupLine(fromPos, toPos, inversing, forward);
			}
			else
			{
				DisableLine();
			}

			SetupPositionProgress(fromPos, toPos, inversing);
			SetUnitAngle(lineAngle, inversing);

			SetupColor(forward);
		}

		/// <summary>
		/// Unknown unit types fall back to red, as on the line.
		/// </summary>
		private void SetupColor(bool forwardDirection)
		{
			Color color = GetLineColor(Color.red, forwardDirection);

			foreach (Renderer coloringObject in ColoringObjects)
			{
				coloringObject.material.color = color;
			}
		}

		/// <summary>
		/// Both ends are raised by UnitsHeight, matching the height at which GetMiddlePosition
		/// places the view. On the return leg the ends are swapped.
		/// </summary>
		private void SetupPositionProgress(Vector3 from, Vector3 to, bool inversingDirection)
		{
			from.y += UnitsHeight;
			to.y += UnitsHeight;

			if (inversingDirection)
			{
				PositionProgress.From = to;
				PositionProgress.To = from;
			}
			else
			{
				PositionProgress.From = from;
				PositionProgress.To = to;
			}
		}

		/// <summary>
		/// Every model is hidden, then one is shown, so exactly one is active. The index mixes the
		/// owner and unit ids. For example, with 4 models, an owner value of 3 and a unit value of
		/// 2 give (3 + 2) % 4 = 1.
		/// </summary>
		private void SelectUnit(long ownerId, long unitId)
		{
			if (Units.Length == 0)
			{
				return;
			}

			foreach (GameObject u in Units)
			{
				u.SetActive(false);
			}

			int max = Units.Length;

			uint owner = RandomHelper.GetSimplePseudoRandom((uint)ownerId, max);
			uint unit = RandomHelper.GetSimplePseudoRandom((uint)unitId, max);

			// Unit colors depends on two random end so too much colors
			long index = (owner + unit) % max;

			_currentUnit = Units[index];
			_currentUnit.SetActive(true);

			// Units must has different height
			float h = RandomHelper.GetSimplePseudoRandom((uint)unitId, MaxHeightOffset) + index * 0.1f;
			_currentUnit.transform.localPosition = new Vector3(0, h);
		}

		/// <summary>
		/// On the return leg the point order is reversed, so the line runs from the target back to
		/// the start. Flush is called after the single AddLine that follows Clear.
		/// </summary>
		private void SetupLine(Vector3 pos1, Vector3 pos2, bool inversingDirection, bool forward)
		{
			Linesrender.gameObject.SetActive(true);

			Color color = GetLineColor(Color.red, forward);

			BetterList<Vector3> points = new BetterList<Vector3>();
			points.AddRange(!inversingDirection ? new[] { pos1, pos2 } : new[] { pos2, pos1 });

			Linesrender.Clear();
			Linesrender.AddLine(points, color);
			Linesrender.Flush();

			_isLineSetup = true;
		}

		private void EnableLine()
		{
			Linesrender.gameObject.SetActive(true);
		}

		private void DisableLine()
		{
			Linesrender.gameObject.SetActive(false);
		}

		/// <summary>
		/// A 180 degree turn on the return leg makes the model face back along the same line. If
		/// SelectUnit found no models, this returns early.
		/// </summary>
		private void SetUnitAngle(float angle, bool inversingDirection)
		{
			if (!_currentUnit)
			{
				return;
			}

			_currentUnit.transform.localEulerAngles = new Vector3(0, angle + (!inversingDirection ? 0 : 180), 0);
		}

		private Vector3 GetRealPosition(MapPosStruct pos)
		{
			return GlobalMapHelper.MapPosToRealPos(pos, MapBuilder.Scale);
		}

		private Vector3 GetRealPositionWithOffset(MapPosStruct pos, int additionalSeed)
		{
			return GetRealPosition(pos) + GetOffset(pos, additionalSeed);
		}

		/// <summary>
		/// Output from zero [-maxOffset/2, +maxOffset/2]
		/// With random algorithm result is less than maxOffset
		/// </summary>
		private static int GetOffset(int pos, int max, int additionalSeed)
		{
			int rand = (int)RandomHelper.GetSimplePseudoRandom((uint)(pos + additionalSeed), max);
			return max / 2 - rand;
		}

		private Vector3 GetOffset(MapPosStruct pos, int additionalSeed)
		{
			return new Vector3(GetOffset(pos.X, MaxLineOffset, additionalSeed), 0,
				GetOffset(pos.Y, MaxLineOffset, additionalSeed));
		}

		/// <summary>
		/// Atan2(x, z) measures the heading around Y from +Z towards +X. A direction of (1, 0, 0)
		/// gives 90 degrees.
		/// </summary>
		private static float GetLineAngle(Vector3 first, Vector3 second)
		{
			Vector3 direction = second - first;
			float angleRad = (float)Math.Atan2(direction.x, direction.z);
			return angleRad * Mathf.Rad2Deg;
		}

		/// <summary>
		/// The return leg always uses index 2, whatever the unit type. Types not listed give -1,
		/// which GetLineColor turns into the colour passed in.
		/// </summary>
		private int GetColorIndex(bool forwardDirection)
		{
			if (!forwardDirection)
			{
				return 2;
			}

			switch (Context.CurrentStaticState.Value.UnitType)
			{
				case BaseGlobalMapUnitContext.UnitType.Robbery:
					return 0;
				case BaseGlobalMapUnitContext.UnitType.Intelligence:
					return 2;
				case BaseGlobalMapUnitContext.UnitType.Reinforcement:
					return 1;
				case BaseGlobalMapUnitContext.UnitType.Caravan:
					return 4;
				case BaseGlobalMapUnitContext.UnitType.Return:
					return 3;
				case BaseGlobalMapUnitContext.UnitType.Harvester:
					return 0;
			}

			return -1;
		}

		private Color GetLineColor(Color currentColor, bool forwardDirection)
		{
			int index = GetColorIndex(forwardDirection);
			return index == -1 ? currentColor : ColorList.Colors[index];
		}

		private Vector3 GetMiddlePosition(Vector3 pos1, Vector3 pos2)
		{
			Vector3 middle = (pos1 + pos2) / 2f;
			return new Vector3(middle.x, UnitsHeight, middle.z);
		}

		public void ShowInfo(bool left)
		{
			CallbackToggle();
		}

		protected void CallbackToggle()
		{
			Context.OpenMenu();
		}

		/// <summary>
		/// Any camera press closes the menu. The line is hidden only if it was forced on by a
		/// click, not if the state itself asks for it.
		/// </summary>
		private void CameraPress()
		{
			Context.CloseMenu();

			if (Context.CurrentStaticState.Value == null)
			{
				return;
			}

			if (Context.CurrentStaticState.Value.IsShowLine)
			{
				return;
			}

			DisableLine();
			_forceShowLine = false;
		}

		/// <summary>
		/// The click opens the menu first. It then shows the line only if it is not already
		/// visible, reusing the built line when the last dynamic update has not invalidated it.
		/// </summary>
		protected override void ImageClickHandlerOnClickEvent()
		{
			if (!ContextEnabled)
			{
				return;
			}

			CallbackToggle();

			if (_forceShowLine || Context.CurrentStaticState.Value.IsShowLine)
			{
				return;
			}

			if (_isLineSetup)
			{
				EnableLine();
			}
			else
			{
				bool inversingDirection = Context.CurrentDynamicState.Value.IsInversingDirection;
				BaseGlobalMapUnitContext.UnitStaticState staticState = Context.CurrentStaticState.Value;
				Vector3 fromPos = GetRealPositionWithOffset(staticState.FromMapPos, (int)Context.UnitId);
				Vector3 toPos = GetRealPositionWithOffset(staticState.ToMapPos, (int)Context.UnitId);

				SetupLine(fromPos, toPos, inversingDirection, Context.CurrentDynamicState.Value.IsForwardDirection);
			}

			_forceShowLine = true;
		}
	}
}
