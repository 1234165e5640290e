/*
 * Attribute naming an enum for an integer field, either by type name or by Type. Each constructor
 * sets only one of the two fields.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc.PropertyAttributes
{
	public class EnumForIntegerAttribute : PropertyAttribute
	{
		public string EditorEnumTypeName;

		public Type EnumType;

		public EnumForIntegerAttribute(string editorTypeName)
		{
			EditorEnumTypeName = editorTypeName;
		}

		public EnumForIntegerAttribute(Type type)
		{
			EnumType = type;
		}
	}
}
