namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Parts of a component's font setting; Fonts is their count.
    /// </summary>
    public enum ComponentFont
    {
        Size,
        Style,
        Fonts
    }
}
