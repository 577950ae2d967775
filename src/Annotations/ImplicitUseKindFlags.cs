/*
 * Bit flags in which Default combines Access, Assign and InstantiatedWithFixedConstructorSignature
 * to give 7, excluding InstantiatedNoFixedConstructorSignature, which is 8.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
