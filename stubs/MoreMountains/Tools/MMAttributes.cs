// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the inspector attributes [ReadOnly] and [Information].
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Shows a field in the inspector without letting it be edited. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Shows a help box next to a field in the inspector. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InformationAttribute : PropertyAttribute
    {
        public enum InformationType
        {
            Info
        }

        public InformationAttribute(string message, InformationType type, bool messageAfterProperty)
        {
        }
    }
}
