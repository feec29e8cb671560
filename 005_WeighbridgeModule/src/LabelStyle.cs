namespace WeighbridgeModule
{
    /// <summary>
    /// How Shared.SetStyledLabel shows a text.
    /// </summary>
    public enum LabelStyle
    {
        Normal = 0,
        NotImportant,
        Warning,
        Error,
        Fatal,
    }
}
