namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of a ScreenLoad instruction; slot 0 is the instruction's name, as in every instruction.
    /// </summary>
    public enum LoadRequest
    {
        LoadData = 1,
        Tabname
    }
}
