namespace TalreFen.Core.Enums
{
    /// <summary>
    /// The integer values may be used to pick the button kind, so add new kinds with new numbers
    /// rather than renumbering.
    /// </summary>
    public enum ToolbarButtonType
    {
        /// <summary>
        /// Command
        /// </summary>
        CommandButton = 0,

        /// <summary>
        /// Special Command that would have already defined Steps Ahead
        /// </summary>
        SpecialButton = 1,

        /// <summary>
        /// Print Button
        /// </summary>
        PrintButton = 2,

        /// <summary>
        /// Function Button
        /// </summary>
        FunctionButton = 3,

        /// <summary>
        /// Grid Functionality
        /// </summary>
        GridButton = 4,

        /// <summary>
        /// Export Button
        /// </summary>
        ExportButton = 5,

        /// <summary>
        /// Other Forms of Buttons
        /// </summary>
        OtherButton = 6
    }
}
