/*
 * What a notification shows: a title, a message, and whether it tells of a success (true), a
 * failure (false) or neither (null).
 */
namespace CalibrationUtilityTool.CommonResources.ViewModel
{
    public class NotificationViewModel
    {
        public NotificationViewModel(string title, string message, bool? isSuccess = null)
        {
            Title = title;
            Message = message;
            IsSuccess = isSuccess;
        }

        public string Title { get; }

        public string Message { get; }

        public bool? IsSuccess { get; }
    }
}
