/*
 * Keeps a static registry of sprite size and frame lists keyed by SpritesType. Components register
 * in Awake and are removed in OnDestroy. GetsSprites returns the registered Data for a type, or
 * null if no such component is alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class GlobalSpritesList : MonoBehaviour
	{

		public enum SpritesType
		{
			GlobalMapEmptiness
		}

		/// <summary>
		/// Serializable so the inspector can edit and save the Width, Height and FrameName entries.
		/// </summary>
		[Serializable]
		public class SpriteData
		{
			public int Width;
			public int Height;
			public string FrameName;
		}

		public SpritesType Type;

		public List<SpriteData> Data;

		private static readonly Dictionary<Int32, GlobalSpritesList> _items = new Dictionary<int, GlobalSpritesList>();

		public static List<SpriteData> GetsSprites(SpritesType type)
		{
			GlobalSpritesList spriteList;
			if (_items.TryGetValue((Int32) type, out spriteList))
				return spriteList.Data;
			return null;
		}

		protected void Awake()
		{
			_items[(Int32) Type] = this;
		}

		protected void OnDestroy()
		{
			_items.Remove((Int32) Type);
		}
	}
}
