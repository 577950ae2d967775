/*
 * Marker attribute with no members, usable only on methods and properties.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Property)]
    public sealed class AspDataFieldAttribute : Attribute { }
}
