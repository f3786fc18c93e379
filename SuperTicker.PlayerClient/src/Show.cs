/*
 * Show wraps a show record read through IDataAccess and drives the zones of its project.
 * CreateShow resolves the project and loads the rundown; ApplyRundown and RefreshZones then give
 * each zone its rundown entry, matched by zone name. SetOnline, SetOffline, Clear and TakeOver
 * pass their call on to every zone. SetOnline and TakeOver first re-apply the stored rundown, then
 * hand one ManualResetEvent to every zone and set it only after the loop has called them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperTicker.ClientAPI;

namespace SuperTicker.PlayerClient
{
    public class Show : IDisposable
    {
        private IDataAccess DataAccess;

        public static Show CreateShow(IDataAccess dataAccess, IEngine engine, IList<Project> projectList, dynamic showData, string basePath)
        {
            // A record without an id yields null instead of a Show, so callers must check the
            // result.
            if (showData == null || showData.id == null)
                return null;

            Show show = new Show(dataAccess)
            {
                Id = showData.id,
                Name = showData.name,
                Project = Project.FindOrCreateProject(engine, dataAccess, projectList, showData.project, basePath)
            };

            // A project that can be neither found nor created also yields null, before the rundown
            // is queried.
            if (show.Project == null)
                return null;

            // The rundown is fetched from its href, while the raw project record is kept so
            // TakeOver can query its href later.
            show.Rundown = dataAccess.Query(showData.rundown.href);
            show.ProjectData = showData.project;

            return show;
            
        }

        public Show(IDataAccess dataAccess)
        {
            DataAccess = dataAccess;
        }

        public long Id { get; private set; }

        public dynamic Rundown { get; private set; }

        public dynamic ProjectData { get; private set; }

        public string Name { get; private set; }

        public Project Project { get; private set; }


        /// <summary>
        /// Called right after all the shows have been added to the list
        /// </summary>
        public void ResetRundown()
        {
            RefreshZones();
        }

        public bool ApplyRundown(dynamic rundown)
        {
            // A rundown missing its id or zone list is rejected with false and no zone changes.
            if (rundown.id == null || rundown.zones == null)
                return false;

            // A rundown whose id equals the stored one's counts as already applied and leaves the
            // zones untouched.
            if (Rundown != null && Rundown.id == rundown.id)
                return true;

            // The rundown lists its zones by name, as RefreshZones reads them.
            List<dynamic> zones = rundown.zones;
            foreach (KeyValuePair<string, Zone> zone in this.Project.Zones)
            {
                dynamic zoneRundown = zones.FirstOrDefault(x => x.name.Equals(zone.Key));
                if (zoneRundown != null)
                {
                    // Only the entry's link is passed here, whereas RefreshZones passes the whole
                    // entry; zones with no entry keep their current rundown.
                    zone.Value.ApplyRundown(rundown.id, zoneRundown.link);
                }
            }

            // After a change the new rundown replaces the one loaded at creation, so RefreshZones
            // reads its zones.
            this.Rundown = rundown;

            return true;
        }

        public bool SetOnline(int outputIndex)
        {
            if (Project == null)
                return false;

            // The stored rundown is re-applied to the zones before any of them goes online.
            RefreshZones();

            System.Threading.ManualResetEvent showCompleteEvent = new System.Threading.ManualResetEvent(false);

            foreach (KeyValuePair<string, Zone> zone in this.Project.Zones)
            {
                zone.Value.SetOnline(outputIndex, showCompleteEvent);
            }

            // The event is signalled only once every zone has received its SetOnline call.
            showCompleteEvent.Set();

            return true;
        }

        public bool SetOffline()
        {
            // Without a project nothing happens, yet true is still returned, as in Clear.
            if (Project != null)
            {
                foreach (KeyValuePair<string, Zone> zone in this.Project.Zones)
                    zone.Value.SetOffline();
            }

            return true;
        }

        public bool Clear()
        {
            if (Project != null)
            {
                foreach (KeyValuePair<string, Zone> zone in this.Project.Zones)
                    zone.Value.Clear();
            }
            return true;
        }

        private void RefreshZones()
        {
            // With no stored rundown the zones are left as they are.
            if (Rundown != null)
            {
                List<dynamic> zones = Rundown.zones;

                foreach (Zone zone in this.Project.Zones.Values)
                {
                    // A zone named bug, in any letter case, gets the rundown id with a null entry,
                    // so the rundown need not list it.
                    if (zone.Name.Equals("bug", StringComparison.CurrentCultureIgnoreCase))
                    {
                        zone.ApplyRundown(Rundown.id, null);
                    }
                    else
                    {
                        dynamic zoneRundown = zones.FirstOrDefault(x => x.name.Equals(zone.Name));
                        if (zoneRundown != null)
                        {
                            zone.ApplyRundown(Rundown.id, zoneRundown);
                        }
                    }
                }
            }
        }

        public void TakeOver(Show oldShow)
        {
            RefreshZones();

            // Taking over from a show with the same id only refreshes zones and skips the graphics
            // query.
            if (Id != oldShow.Id)
            {
                System.Threading.ManualResetEvent showCompleteEvent = new System.Threading.ManualResetEvent(false);
                dynamic graphics = DataAccess.Query(ProjectData.href);
                // When the project record has no graphics, no zone is updated, but the event is
                // still set.
                if (graphics.graphics != null)
                {
                    foreach (Zone zone in this.Project.Zones.Values)
                    {
                        zone.UpdateGraphics(graphics.graphics, showCompleteEvent);
                    }
                }
                showCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Dispose releases nothing.
        /// </summary>
        public void Dispose()
        { }
    }
}
