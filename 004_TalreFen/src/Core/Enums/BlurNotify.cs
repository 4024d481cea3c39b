namespace TalreFen.Core.Enums
{
    /// <summary>
    /// The values are not in declaration order: Notify_OnChange is 1 and Notify_WhenServerEmpty is
    /// 2. Code stores them as ints, so existing numbers must not change.
    /// </summary>
    public enum BlurNotify
    {
        /// <summary>
        /// Always Update the Field Value to the Server
        /// </summary>
        Notify_Always = 0,
        /// <summary>
        /// Only Upload to the Server when its Empty
        /// </summary>
        Notify_WhenServerEmpty = 2,
        /// <summary>
        /// Only Upload to the Server when the Value has changed
        /// </summary>
        Notify_OnChange = 1,
        /// <summary>
        /// When the Field Cannot be Applicable
        /// </summary>
        Not_Applicable = 99
    }
}
