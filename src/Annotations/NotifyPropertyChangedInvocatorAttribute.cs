/*
 * Marker attribute with no members for a method that raises PropertyChanged for its caller.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }
}
