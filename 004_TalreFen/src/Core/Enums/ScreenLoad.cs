namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of a ScreenLoad instruction's LoadData field.
    /// </summary>
    public enum ScreenLoad
    {
        Title
    }
}
