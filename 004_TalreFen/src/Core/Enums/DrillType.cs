namespace TalreFen.Core.Enums
{
    public enum DrillType
    {
        /// <summary>
        /// The other values match the numbers in their key names, with 1 unused.
        /// </summary>
        None = 0,
        /// <summary>
        /// Drill the Current Window
        /// </summary>
        F2 = 2,
        /// <summary>
        /// Drill Another Window
        /// </summary>
        F3 = 3,
        /// <summary>
        /// Drill Another Additional Window
        /// </summary>
        F4 = 4
    }
}
