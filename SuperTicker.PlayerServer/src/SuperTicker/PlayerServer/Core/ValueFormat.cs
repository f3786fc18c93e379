namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Represents the possible data value types in a CTE database.
    /// </summary>
    public enum ValueFormat
    {
        StringFormat,
        DateFormat,
        NumberFormat,
        BooleanFormat
    }
}
