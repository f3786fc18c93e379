/*
 * Settings view model for one instance, layered over an SdiInstanceSettings backing store handed
 * to the base InstanceSettingsModel. Each property reads and writes the matching backing-store
 * field and raises a change notification under its own name. The Category and DisplayName
 * attributes group them under Graphics with readable labels for property-grid style editors.
 */
using SuperTicker.PlayerServer.Core;
using System;
using System.ComponentModel;
using SuperTicker.Player.ClientApp.Model;

namespace SuperTicker.Player.ClientApp.ViewModel
{
    public class SdiInstanceSettingsModel : Common.ViewModel.InstanceSettingsModel
    {
        /// <summary>
        /// A null argument starts from a new default SdiInstanceSettings.
        /// </summary>
        public SdiInstanceSettingsModel(SdiInstanceSettings data = null)
             : base(data ?? new SdiInstanceSettings())
        {
        }

        /// <summary>
        /// Wraps a new SdiInstanceSettings built from the original's store rather than the same
        /// object; AddInstance uses this to seed a new instance from an existing one.
        /// </summary>
        public SdiInstanceSettingsModel(SdiInstanceSettingsModel original)
            : base(new SdiInstanceSettings(original.SdiBackingStore))
        {
        }

        /// <summary>
        /// The base BackingStore seen as SdiInstanceSettings; every property below reads and writes
        /// through it.
        /// </summary>
        public SdiInstanceSettings SdiBackingStore
        {
            get
            {
                return BackingStore as SdiInstanceSettings;
            }
        }

        /// <summary>
        /// When this host is blank, StartupClient substitutes localhost with the server's own port
        /// and endpoint.
        /// </summary>
        [Category("Graphics")]
        [DisplayName("Player Host Name")]
        public string CustomDataHost
        {
            get
            {
                return SdiBackingStore.CustomDataHost;
            }
            set
            {
                SdiBackingStore.CustomDataHost = value;
                NotifyPropertyChanged("CustomDataHost");
            }
        }

        [Category("Graphics")]
        [DisplayName("Player Port")]
        public int CustomDataPort
        {
            get
            {
                return SdiBackingStore.CustomDataPort;
            }
            set
            {
                SdiBackingStore.CustomDataPort = value;
                NotifyPropertyChanged("CustomDataPort");
            }
        }

        [Category("Graphics")]
        [DisplayName("Player Endpoint")]
        public string CustomDataEndpoint
        {
            get
            {
                return SdiBackingStore.CustomDataEndpoint;
            }
            set
            {
                SdiBackingStore.CustomDataEndpoint = value;
                NotifyPropertyChanged("CustomDataEndpoint");
            }
        }

        [Category("Graphics")]
        [DisplayName("Device Index")]
        public int DeviceIndex
        {
            get
            {
                return SdiBackingStore.DeviceIndex;
            }
            set
            {
                SdiBackingStore.DeviceIndex = value;
                NotifyPropertyChanged("DeviceIndex");
            }
        }

        [Category("Graphics")]
        [DisplayName("Layer Offset")]
        public int LayerOffset
        {
            get
            {
                return SdiBackingStore.LayerOffset;
            }
            set
            {
                SdiBackingStore.LayerOffset = value;
                NotifyPropertyChanged("LayerOffset");
            }
        }
    }
}
