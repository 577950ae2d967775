/*
 * Four assertion conditions: IS_TRUE is zero and the others follow as 1, 2 and 3.
 */
namespace CalibrationUtilityTool.Annotations {
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }
}
