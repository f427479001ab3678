using System;
using System.Reflection;

public static class ExtensionMethods
{
    /// <summary>
    /// Used to get values from fields and properties 
    /// </summary>
    /// <param name="memberInfo"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static object GetValue(this MemberInfo memberInfo, object target)
    {
        // Properties are read with no index arguments, so indexers cannot be read this way.
        var info = memberInfo as PropertyInfo;

        if (info != null)
        {
            var propertyInfo = info;
            return propertyInfo.GetValue(target, null);
        }

        var fieldInfo = memberInfo as FieldInfo;
        if (fieldInfo != null)
        {
            return fieldInfo.GetValue(target);
        }

        // Only properties and fields are supported. Methods, events and other members throw.
        throw new InvalidOperationException(string.Format("Cannot extract value using {0}", memberInfo.GetType().FullName));
    }

    /// <summary>
    /// Used to set values on fields or properties
    /// </summary>
    /// <param name="memberInfo"></param>
    /// <param name="target"></param>
    /// <param name="newValue"></param>
    public static void SetValue(this MemberInfo memberInfo, object target, object newValue)
    {
        // A read-only property throws from the reflection call, not from this check.
        if (memberInfo is PropertyInfo)
        {
            (memberInfo as PropertyInfo).SetValue(target, newValue, null);
            return;
        }

        var fieldInfo = memberInfo as FieldInfo;
        if (fieldInfo != null)
        {
            fieldInfo.SetValue(target, newValue);
            return;
        }

        throw new InvalidOperationException(string.Format("Cannot set value using {0}", memberInfo.GetType().FullName));
    }
}
