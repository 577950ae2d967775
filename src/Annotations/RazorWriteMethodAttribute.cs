/*
 * Marker attribute without data, limited by AttributeUsage to method declarations.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute { }
}
