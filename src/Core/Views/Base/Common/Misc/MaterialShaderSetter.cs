/*
 * Applies a shader and a list of property values to the assigned Material, one frame after Start.
 * Each entry's PropertyType selects which setter receives the Vector4 Value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    public class MaterialShaderSetter : MonoBehaviour
    {
		public enum PropertyType
		{
			Color,
			Float,
			Int,
			Vector
		}

		[Serializable]
		public class ShaderSetterProperty
		{
			public string PropertyName;
			public PropertyType Type;
			public Vector4 Value;
			public bool IsColorByte;
		}

		public Material Material;
		public string ShaderName;
		public List<ShaderSetterProperty> DefaultPropertiesValues = new List<ShaderSetterProperty>();

		private IEnumerator Start()
		{
			// Work resumes on the following frame, after the first frame's Start calls have run.
			yield return null;
			if (Material)
			{
				if (!string.IsNullOrEmpty(ShaderName))
				{
					// Shader.Find returns null for an unknown name, so the material keeps its
					// current shader.
					var shader = Shader.Find(ShaderName);
					if (shader)
					{
						Material.shader = shader;
					}
				}
				foreach (var prop in DefaultPropertiesValues)
				{
					switch (prop.Type)
					{
						case PropertyType.Color:
							// With IsColorByte, Value holds 0–255 channels, so (255, 128, 0, 255)
							// becomes (1, about 0.5, 0, 1).
							Material.SetColor(prop.PropertyName, prop.IsColorByte ? prop.Value/255f : prop.Value);
							break;
						case PropertyType.Float:
							// Float and Int entries read only Value.x; Int truncates it, so 2.9
							// becomes 2.
							Material.SetFloat(prop.PropertyName, prop.Value.x);
							break;
						case PropertyType.Int:
							Material.SetInt(prop.PropertyName, (int)prop.Value.x);
							break;
						case PropertyType.Vector:
							Material.SetVector(prop.PropertyName, prop.Value);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		}
	}
}
