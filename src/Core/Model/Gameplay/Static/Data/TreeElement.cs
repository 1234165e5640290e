/*
 * Technology tree element read from JSON, with its grid position, part flags, optional echelon and
 * grouped routes.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
	public class RoutesGroup {
		[JsonAttribute(name: "r")]
		public Dictionary<Int32, List<Int32>> Routes;
	}

	public class TreeElement {
		[JsonAttribute(name: "i")]
		public Int32 TypeId;
		[JsonAttribute(name: "x")]
		public Int32 X;
		[JsonAttribute(name: "y")]
		public Int32 Y;
		[JsonAttribute(name: "e")]
		public PartOld OldElements;
		[JsonAttribute(name: "n")]
		public Part Elements;
		/// <summary>
		/// Nullable, so an element may have no echelon at all.
		/// </summary>
		[JsonAttribute(name: "c")]
		public Int32? Echelon;
		[JsonAttribute(name:"t")]
		public TechnologyTreeId TechnologyTreeId;

		/// <summary>
		/// Its key "r" sits inside this nested object.
		/// </summary>
		[JsonAttribute(name:"r")]
		public RoutesGroup Routes;
	}
}
