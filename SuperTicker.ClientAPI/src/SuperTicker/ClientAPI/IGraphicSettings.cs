/*
 * Getter-only settings grouping a custom data connection, a default project folder, an online flag
 * and device and layer numbers.
 */
namespace SuperTicker.ClientAPI
{
    public interface IGraphicSettings
    {
        string CustomDataHost { get; }
        int CustomDataPort { get; }
        string CustomDataEndpoint { get; }
        string DefaultProjectFolder { get; }
        bool AlwaysOnline { get; }
        int DeviceIndex { get; }
        int LayerOffset { get; }
    }
}
