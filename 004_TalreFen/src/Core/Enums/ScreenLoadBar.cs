namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of a component's property array.
    /// </summary>
    public enum ScreenLoadBar
    {
        Id,
        Tooltip = 6,
        ComponentFont = 8
    }
}
