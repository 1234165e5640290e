/*
 * Keeps one SectorBuildingView per building context in the sector context's Buildings collection,
 * in the same order, by mirroring the collection's insert, range-insert, remove and clear events
 * into the private _views list. Bind takes the context from the assigned SectorView, binds the
 * static views, subscribes to the events, and then replays the current buildings as one range
 * insert. Unbind unsubscribes and destroys the created views. As ISectorManager it passes itself
 * to every view it binds, exposing the drag camera, detail templates, slot offset and sector size,
 * and it hides all selectors while the camera is dragged.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using Assets.Mobile.Views.Stormfall.MainScene.Sector.Building;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector.Buildings;
using UnityEngine;

#endregion

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector
{
	public class SectorBinding : Binding, ISectorManager
	{
		#region Public Fields

		#region Inspector Fields

		public GameObject SectorBuildingPrefab;

		public UIWidget SectorWidget;

		public DragCamera SectorDragCamera;

		public SectorView View;

		public GameObject BuildingsContainer;

		public Vector2 SlotsOffset;

		public List<StaticBuildingView>		StaticViews;

		public List<GameObject>	BuildingDetailsTemplates;

		#endregion

		#endregion

		#region Private Fields
		
		/// <summary>
		/// Index i holds the view for _context.Buildings[i]. When CreateElement fails, a null entry
		/// is still stored so the positions stay aligned. The capacity of 80 is only a starting
		/// size.
		/// </summary>
		private readonly List<SectorBuildingView> _views = new List<SectorBuildingView>(80);

		private StormfallSectorContext _context;

		#endregion

		#region Properties

		Core.Views.Base.Common.IDraggableCamera ISectorManager.DragCamera
		{
			get { return SectorDragCamera; }
		}

		System.Collections.ObjectModel.ReadOnlyCollection<GameObject> ISectorManager.BuildingDetailsTemplates
		{
			get { return BuildingDetailsTemplates.AsReadOnly(); }
		}

		Vector2 ISectorManager.SlotsOffset
		{
			get { return SlotsOffset; }
		}

		public Vector2 SectorSize
		{
			// The widget's pixel size: a 2048 by 1536 widget gives (2048, 1536). SectorView uses
			// it to centre camera targets and to limit zoom.
			get { return new Vector2(SectorWidget.width, SectorWidget.height); }
		}

		public bool AnimationEnabled
		{
			// False before Bind and after Unbind, because _context is null then.
			get { return _context != null && _context.AnimationEnabled.Value; }
		}

		#endregion

		#region Class StaticBuildingView

		/// <summary>
		/// A view placed in the scene rather than spawned. An empty Path binds it to the sector
		/// context itself; any other path binds it to the inner context found at that path.
		/// </summary>
		[Serializable]
		public class StaticBuildingView
		{
			public SectorBuildingView View;
			public BindingPath Path;
		}

		#endregion

		#region Public Methods

		public SectorBuildingView GetView(Func<SectorBuildingView, bool> func)
		{
			// Searches in collection order and returns null when no view matches.
			return _views.FirstOrDefault(func);
		}

		#endregion

		#region Unity Methods

		protected override void OnDestroyed()
		{
			_views.Clear();
			base.OnDestroyed();
		}

		#endregion

		#region Protected Methods

		protected override void Bind()
		{
			_context = View != null ? View.Context : null;

			// A SectorView that is assigned but has no context also fails here.
			if (_context == null) throw new InvalidOperationException("SET SectorView");

			// Static views get their contexts once per Bind. Collection events never rebind them.
			ProcessStaticBuildings(_context);

			var buildings = _context.Buildings;

			if (SectorDragCamera != null)
			{
				SectorDragCamera.OnCameraDrag += HideSelectionByCameraDrag;
			}
			buildings.OnItemsRangeInsert += BuildingsOnItemsRangeInsert;
			buildings.OnItemRemove += BuildingsOnItemRemove;
			buildings.OnItemInsert += BuildingsOnItemInsert;
			buildings.OnItemsClear += BuildingsOnItemsClear;

			// Existing items are replayed as a single insert at position 0, so _views starts
			// aligned with the collection. Later changes arrive through the events subscribed
			// above.
			BuildingsOnItemsRangeInsert(0, EnumerateBuildings());
		}

		protected override void Unbind()
		{
			// Calling Unbind without a successful Bind does nothing.
			if (_context == null)
			{
				return;
			}
			if (SectorDragCamera != null)
			{
				SectorDragCamera.OnCameraDrag -= HideSelectionByCameraDrag;    
			}

			var collection = _context.Buildings;
			collection.OnItemsRangeInsert -= BuildingsOnItemsRangeInsert;
			collection.OnItemRemove -= BuildingsOnItemRemove;
			collection.OnItemInsert -= BuildingsOnItemInsert;
			collection.OnItemsClear -= BuildingsOnItemsClear;

			// From this point AnimationEnabled reports false, including while the views below are
			// destroyed.
			_context = null;

			BuildingsOnItemsClear();
		}
		#endregion

		#region Private Methods

		private void ProcessStaticBuildings(StormfallSectorContext context)
		{
			if (StaticViews == null || StaticViews.Count <= 0) return;

			foreach (var staticView in StaticViews)
			{
				if (staticView.View == null) continue;

				IContext choosedContext = context;
				if (!staticView.Path.Empty)
				{
					choosedContext = context.FindInnerContext(staticView.Path, this);
				}
				staticView.View.SetContext(choosedContext, this);
			}
		}

		private void HideSelectionByCameraDrag()
		{
			// Only subscribed between Bind and Unbind, while _context is set.
			_context.HideAllSelectors();
		}
		
		private void BuildingsOnItemsClear()
		{
			foreach (var view in _views)
			{
				DestroyElement(view);
			}

			// Emptied after destroying, so positions start again from 0 on the next insert.
			_views.Clear();
		}

		private void BuildingsOnItemInsert(int position, Context insertedItem)
		{
			// Inserting at the collection's own index keeps both lists aligned.
			_views.Insert(position, CreateElement(insertedItem));
		}

		private void BuildingsOnItemRemove(int position)
		{
			// The indexer throws ArgumentOutOfRangeException when position is not below
			// _views.Count.
			var view = _views[position];

			DestroyElement(view);
			_views.RemoveAt(position);
		}

		private void BuildingsOnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
		{
			// Select is lazy. InsertRange enumerates it, creating each view in order, and during
			// Bind it also walks EnumerateBuildings at this point.
			var views = insertedItems.Select(CreateElement);
			_views.InsertRange(position, views);
		}

		private IEnumerable<IContext> EnumerateBuildings()
		{
			if (_context != null)
			{
				// Count is re-read on every step. The method yields nothing while unbound.
				for (int i = 0; i < _context.Buildings.Count; i++)
				{
					yield return _context.Buildings[i];
				}
			}
		}

		private SectorBuildingView CreateElement(IContext i_cx)
		{
			// The view is parented under BuildingsContainer when one is assigned, otherwise under
			// this binding's own GameObject.
			GameObject newSector = NGUITools.AddChild(BuildingsContainer??gameObject, SectorBuildingPrefab);
			// A prefab without a SectorBuildingView gives null, which is logged below and still
			// returned.
			var result = newSector != null ? newSector.GetComponent<SectorBuildingView>() : null;
			if (result != null)
			{
				result.SetContext(i_cx, this);
			}
			else
			{
				Debug.LogWarning(string.Format("Cannot create Sector Element for context = {0}", i_cx));
			}
			return result;
		}

		private void DestroyElement(SectorBuildingView cx)
		{
			// Unity's bool conversion treats destroyed objects as false, so null entries and views
			// already destroyed are skipped. Destroy takes effect at the end of the frame.
			if (cx && cx.gameObject)
			{
				Destroy(cx.gameObject);
			}
		}

		#endregion
	}
}
