namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of a component's property array; Button.cs and Label.cs read the same slots by number.
    /// </summary>
    public enum ScreenLoadBar
    {
        Id,
        Tooltip = 6,
        ComponentFont = 8
    }
}
