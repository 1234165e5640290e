/*
 * Holds one frame of a sprite atlas as read from JSON: its frame rectangle, where the trimmed
 * image sits, and the original size. Padding is derived from those sizes. GetRect looks up the
 * frame's rectangle in an animation's coordinate table through FrameCoordsIndex. Equality compares
 * that index plus the two size fields.
 */
namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Sprites
{
	using System;
	using UnityEngine;
	
	//*****************************************************************************
	// Shall solely hold per-frame sprite customizations
	//*****************************************************************************
	[Serializable]
	public class SpriteFrame
	{
		/// <summary>
		/// Not read from JSON; GetRect uses it as the index into the animation's FrameCoords.
		/// </summary>
		[Json.JsonSkipAttribute]						public ushort			FrameCoordsIndex;
		[Json.JsonAttribute("frame")]					public SpriteSize	Frame;
		/// <summary>
		/// Read from JSON but excluded from Unity serialization, unlike Frame and the size fields.
		/// </summary>
		[Json.JsonAttribute("rotated")]					[NonSerialized] public bool		Rotated;
		[Json.JsonAttribute("trimmed")]					[NonSerialized] public bool		Trimmed;
		[Json.JsonAttribute("spriteSourceSize")]		public SpriteSize	SpriteSourceSize;
		[Json.JsonAttribute("sourceSize")]				public Size			SourceSize;

		[Json.JsonSkipAttribute]						[NonSerialized] public int FrameIndex;

		[Json.JsonSkipAttribute]			public int X		{ get { return Frame.X; } }
		[Json.JsonSkipAttribute]			public int Y		{ get { return Frame.Y; } }
		[Json.JsonSkipAttribute]			public int Width	{ get { return Frame.Width; } }
		[Json.JsonSkipAttribute]			public int Height	{ get { return Frame.Height; } }

		[Json.JsonSkipAttribute]			public int PaddingLeft		{ get { return SpriteSourceSize.X; } }
		/// <summary>
		/// Space right of the trimmed image within the original size, e.g. source width 100 with
		/// trimmed X 10 and width 80 gives 100 - 90 = 10.
		/// </summary>
		[Json.JsonSkipAttribute]			public int PaddingRight		{ get { return SourceSize.Width - (SpriteSourceSize.X + SpriteSourceSize.Width); } }
		[Json.JsonSkipAttribute]			public int PaddingTop		{ get { return SpriteSourceSize.Y; } }
		[Json.JsonSkipAttribute]			public int PaddingBottom	{ get { return SourceSize.Height - (SpriteSourceSize.Y + SpriteSourceSize.Height); } }

		/// <summary>
		/// Borders are fixed at 0 whatever the frame data holds.
		/// </summary>
		[Json.JsonSkipAttribute]			public int BorderLeft		{ get { return 0; } }
		[Json.JsonSkipAttribute]			public int BorderRight		{ get { return 0; } }
		[Json.JsonSkipAttribute]			public int BorderTop		{ get { return 0; } }
		[Json.JsonSkipAttribute]			public int BorderBottom		{ get { return 0; } }

		public Rect GetRect(Animation anim)
		{
			// The rectangle comes from the animation's table, not from this frame's own Frame
			// field.
			var FrameCoordsRect = anim.FrameCoords[FrameCoordsIndex];
			return new Rect(FrameCoordsRect.X, FrameCoordsRect.Y, FrameCoordsRect.Width, FrameCoordsRect.Height);
		}

		static bool CompareBaseObjects(SpriteFrame lhs, SpriteFrame rhs)
		{
			bool IsLhsNull = object.ReferenceEquals(lhs, null);
			bool IsRhsNull = object.ReferenceEquals(rhs, null);

			if(IsRhsNull && IsLhsNull)
				return true;
			if(IsRhsNull)
				return false;
			if(IsLhsNull)
				return false;

			// Frame, Rotated, Trimmed and FrameIndex take no part. The size fields are cast to
			// object before ==, so any == overload on their types is not used.
			var Result = (lhs.FrameCoordsIndex == rhs.FrameCoordsIndex) &&
				((object)lhs.SpriteSourceSize == (object)rhs.SpriteSourceSize) &&
				((object)lhs.SourceSize == (object)rhs.SourceSize);

			return Result;
		}

		public static bool operator == (SpriteFrame a, SpriteFrame b)
		{
			return CompareBaseObjects(a, b);
		}

		public static bool operator != (SpriteFrame a, SpriteFrame b)
		{
			return !(a == b);
		}
	}
}
