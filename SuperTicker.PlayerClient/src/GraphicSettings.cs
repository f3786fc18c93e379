/*
 * Plain property bag implementing IGraphicSettings: the data service address, project folder,
 * device index, layer offset and AlwaysOnline flag that GraphicEngine reads.
 */
namespace SuperTicker.PlayerClient
{
    using SuperTicker.ClientAPI;

    public class GraphicSettings : IGraphicSettings
    {
        public string CustomDataHost { get; set; }
        public int CustomDataPort { get; set; }
        public string CustomDataEndpoint { get; set; }
        public string DefaultProjectFolder { get; set; }
        public bool AlwaysOnline { get; set; }
        public int DeviceIndex { get; set; }
        public int LayerOffset { get; set; }
    }
}
