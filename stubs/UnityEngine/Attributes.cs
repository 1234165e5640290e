// Stand-in of the Unity engine: the attributes scripts carry for the editor and serializer.
// SerializeField marks a private field that is serialized (Instantiate copies it, Resources fills
// it); RequireComponent's types are added with the component; the others only describe the field
// or class to the editor.
using System;

namespace UnityEngine;

public sealed class SerializeField : Attribute { }

public sealed class HideInInspector : Attribute { }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public RequireComponent(Type requiredComponent) { Types = new[] { requiredComponent }; }
    internal Type[] Types { get; }
}

public sealed class AddComponentMenu : Attribute
{
    public AddComponentMenu(string menuName) { }
    public AddComponentMenu(string menuName, int order) { }
}

public sealed class ExecuteInEditMode : Attribute { }

public sealed class DisallowMultipleComponent : Attribute { }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ContextMenu : Attribute
{
    public ContextMenu(string itemName) { }
}

/// <summary>Base of the attributes that change how the editor draws a field.</summary>
public abstract class PropertyAttribute : Attribute { }

public sealed class HeaderAttribute : PropertyAttribute
{
    public HeaderAttribute(string header) { }
}

public sealed class RangeAttribute : PropertyAttribute
{
    public RangeAttribute(float min, float max) { }
}

public sealed class SpaceAttribute : PropertyAttribute
{
    public SpaceAttribute(float height) { }
}
