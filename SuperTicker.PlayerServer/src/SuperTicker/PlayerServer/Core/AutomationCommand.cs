using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    public enum AutomationCommand
    {
        /// <summary>
        /// Bring a player online.  Can optionally share show to bring player online in.
        /// </summary>
        Online,

        /// <summary>
        /// Take a player from the air.
        /// </summary>
        Offline,

        /// <summary>
        /// Clear the current event being shown on a player.
        /// </summary>
        Clear,

        /// <summary>
        /// Reset all content and connect with Flow to download new content.
        /// </summary>
        ResetContent,

        /// <summary>
        /// Unload the current data and load in a new set of data.
        /// Can optionally adhere to parameters of the content request being passed in.
        /// Checks content request.Restricted to determine if series filtering is required.
        /// If Restricted is false, load a general CTE database based on project settings.
        /// If restricted is true, load the show specified in command arguments
        /// Checks content request.ResourceId which references the project to load.
        /// If project name is null, the data source will be firing a ChangeProject event
        /// and will load that project instead.
        /// </summary>
        ChangeShow,
    }
}
