/*
 * Declares four value formats; an unset ValueFormat defaults to StringFormat, value zero.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    public enum ValueFormat
    {
        StringFormat,
        DateFormat,
        NumberFormat,
        BooleanFormat,
    }
}
