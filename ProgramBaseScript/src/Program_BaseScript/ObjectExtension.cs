/*
 * Walks the object's class chain upward, checking each type against an open generic definition.
 * For example, a subclass of List<int> matches typeof(List<>). Interfaces are not checked, and a
 * null receiver fails at GetType.
 */
using System;

namespace Program_BaseScript
{
    public static class ObjectExtension
    {
        /// <summary>
        /// 扩展方法：判断对象所属类型是否为指定的泛型类型
        /// </summary>
        public static bool IsGenericType(this object obj, Type genericType)
        {
            Type type = obj.GetType();
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }
    }
}
