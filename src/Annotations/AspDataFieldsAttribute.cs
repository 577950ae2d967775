/*
 * Empty marker attribute that may be placed on methods or properties.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Property)]
    public sealed class AspDataFieldsAttribute : Attribute { }
}
