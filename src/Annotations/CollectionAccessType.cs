/*
 * Flag values in which UpdatedContent is 6, so it always includes ModifyExistingContent.
 */
using System;

namespace CalibrationUtilityTool.Annotations {
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = 4 | ModifyExistingContent
    }
}
