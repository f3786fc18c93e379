/*
 * Keeps the zones to be watched in a list that the constructor creates empty, so MonitoredZones is
 * not null after construction.
 */
using System.Collections.Generic;
using SuperTicker.ClientAPI;
using NormeVex;
using System.Threading.Tasks;
using System.Web;

namespace SuperTicker.PlayerClient
{
    class UpdateMonitor
    {
        public UpdateMonitor()
        {
            MonitoredZones = new List<Zone>();

        }

        private void ZoneCompleted(Zone zone)
        {

            Task.Factory.StartNew(() =>
            {
            });
        }

        /// <summary>
        /// Outside code cannot replace the list, but it can add or remove zones.
        /// </summary>
        public List<Zone> MonitoredZones { get; private set; }
    }
}
