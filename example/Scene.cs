using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Lays the scene out as Unity would load it: every null serialized or public field of a view or
/// UI type gets a child object named after the field, and a serializable class field an instance.
/// </summary>
public static class Scene
{
    /// <summary>The objects that the scene keeps hidden at start.</summary>
    private static readonly string[] Hidden = { "DetailsView", "CalibrationView", "DeleteConfig", "TipsPanel" };

    public static ControllerCenter Load()
    {
        var root = new GameObject("ControllerCenter");
        root.SetActive(false);
        var center = root.AddComponent<ControllerCenter>();
        Fill(center);
        root.SetActive(true);
        return center;
    }

    private static void Fill(Component component)
    {
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var field in component.GetType().GetFields(flags))
        {
            var type = field.FieldType;
            if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
                continue;
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && !typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                field.SetValue(component, Activator.CreateInstance(type));
                continue;
            }
            if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract))
                continue;

            var child = new GameObject(field.Name);
            child.transform.SetParent(component.transform);
            if (Hidden.Contains(field.Name))
                child.SetActive(false);
            if (type == typeof(GameObject))
            {
                field.SetValue(component, child);
            }
            else
            {
                var added = child.AddComponent(type);
                field.SetValue(component, added);
                Fill(added);
            }
        }
    }
}
