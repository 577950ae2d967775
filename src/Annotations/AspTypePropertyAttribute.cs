/*
 * Property-only attribute that carries one flag, set once through its constructor.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspTypePropertyAttribute : Attribute
    {
        /// <summary>
        /// The private setter makes the constructor argument the only source.
        /// </summary>
        public bool CreateConstructorReferences { get; private set; }

        public AspTypePropertyAttribute(bool createConstructorReferences)
        {
            CreateConstructorReferences = createConstructorReferences;
        }
    }
}
