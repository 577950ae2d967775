/*
 * Empty marker attribute that may decorate properties only and holds no state.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute { }
}
