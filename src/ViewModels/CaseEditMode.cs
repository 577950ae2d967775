/*
 * Four modes for editing a case; default(CaseEditMode) is Viewing.
 */
namespace CalibrationUtilityTool.ViewModels
{
    public enum CaseEditMode
    {
        Viewing,
        Editing,
        Creating,
        CreatingFrom
    }
}
