namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Notify_OnChange is 0, the default, while in BlurNotify 0 means Notify_Always. Do not swap
    /// ints between the two enums.
    /// </summary>
    public enum FocusNotify
    {
        /// <summary>
        /// Always Notify the Server
        /// </summary>
        Notify_Always = 1,
        /// <summary>
        /// Only Notify the Server when the Field is Empty
        /// </summary>
        Notify_WhenValueEmpty = 2,
        /// <summary>
        /// Only Notify the Server when the Field's Value has changed
        /// </summary>
        Notify_OnChange = 0,
        /// <summary>
        /// When the Field Cannot be Applicable
        /// </summary>
        Not_Applicable = 99
    }
}
