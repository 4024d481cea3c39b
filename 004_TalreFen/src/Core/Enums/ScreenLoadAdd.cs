namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of a component's additional property array.
    /// </summary>
    public enum ScreenLoadAdd
    {
        AsLabel = 7,
        Disabled = 9,
        Alignment = 10,
        OnFocus,
        OnBlur,
        F2Signal,
        F3Signal,
        F4Signal
    }
}
