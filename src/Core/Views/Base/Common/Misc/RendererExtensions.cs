/*
 * Alpha getters and setters for renderers. Because Color is a struct, the setters copy it, change
 * a, and assign it back. The Renderer overloads go through material, which gives that renderer its
 * own material instance.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    public static class RendererExtensions
	{
		public static float GetAlpha(this SpriteRenderer sr)
		{
			return sr.color.a;
		}

		public static void SetAlpha(this SpriteRenderer sr, float alpha)
		{
			Color curColor = sr.color;
			curColor.a = alpha;
			sr.color = curColor;
		}

		public static float GetAlpha(this Renderer sr)
		{
			return sr.material.color.a;
		}

		public static void SetAlpha(this Renderer sr, float alpha)
		{
			Color curColor = sr.material.color;
			curColor.a = alpha;
			sr.material.color = curColor;
		}
	}
}
