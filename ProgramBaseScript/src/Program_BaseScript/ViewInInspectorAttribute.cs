using System;
using UnityEngine;

namespace Program_BaseScript
{
    /// <summary>
    /// Use this attribute to indicate variables that should be viewable in the inspector.
    /// This attribute does not allow you to set them in the inspector like the [SerializeField] attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ViewInInspectorAttribute : PropertyAttribute
    {
        public ViewInInspectorAttribute()
        {
        }
    }

    /// <summary>
    /// Field-only marker with no state; any display behaviour comes from a matching property
    /// drawer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GameEditElseViewInInspectorAttribute : PropertyAttribute
    {
        public GameEditElseViewInInspectorAttribute()
        {
        }
    }
}
