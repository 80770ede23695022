/*
 * Attaches a text to a type. GetDescription reads it back, and FolderAttribute reuses it to hold a
 * folder name for Json-related types.
 */
using System;
using System.Reflection;

namespace Program_BaseScript
{
    /// <summary>
    /// 帮助 Json 相关类型设定说明
    /// </summary>
    public class DescriptionAttribute : System.Attribute
    {
        public readonly string Description;

        public DescriptionAttribute(string description)
        {
            this.Description = description;
        }

        public static string GetDescription<T>(Type type) where T : DescriptionAttribute
        {
            // Inherit is false, so base-type attributes are ignored. Subclasses of T still match,
            // so asking for DescriptionAttribute can return a FolderAttribute's text.
            object[] attributes = type.GetCustomAttributes(typeof(T), false);

            if (attributes.Length > 0)
            {
                // If several match, the first one returned wins. If none match, the result is an
                // empty string.
                return ((T) attributes[0]).Description;
            }

            return string.Empty;
        }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// Json 中的文件夹说明
    /// </summary>
    public class FolderAttribute : DescriptionAttribute
    {
        public FolderAttribute(string folder) : base(folder)
        {
        }
    }
}
