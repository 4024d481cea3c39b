namespace TalreFen.Core.Enums
{
    /// <summary>
    /// The integer value selects the server protocol, so the numbers must stay fixed.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Communication to UVnasty Server
        /// </summary>
        Socket=0,
        /// <summary>
        /// Communication with Basic (New) Server
        /// </summary>
        NetBasic=1
    }
}
