/*
 * Reads the current player's show state from the database and provides disposal and a cached
 * template name. Every query is keyed by the player name from settings. GetCurrentShow joins the
 * player row to its show, rundown set, project and layout, then packs the result into a dynamic
 * object. The id getters turn an unsigned column into long? and return null when no row is read.
 * GraphicTemplate is worked out once under a lock and reused after that.
 */
#nullable disable
using System;
using System.IO;
using System.Threading.Tasks;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core;

public partial class Instance : IDisposable
{
    public void Dispose()
    {
        // Flow control is stopped first; SuppressFinalize then tells the runtime to skip any
        // finalizer for this object.
        StopFlowControl();
        System.GC.SuppressFinalize(this);
    }

    public long? GetChannelId(DataInstance db)
    {
        var row = db.QuerySingle(@"select channelID from player where player_name=@playerName"
                                 , "@playerName", Settings.PlayerSettings.Name);
        // A null row means no player has this name; otherwise channelID is returned, and it may
        // itself be null.
        return row == null ? null : row.channelID;
    }

    public string GraphicTemplate
    {
        get
        {
            lock (_graphicTemplateLock)
            {
                // The template is only computed while the cache is null, so a null result is
                // computed again on the next access.
                _graphicTemplate = _graphicTemplate ?? GetGraphicTemplate();
                return _graphicTemplate;
            }
        }
    }

    private string GetGraphicTemplate()
    {
        var project = GetCurrentProject(null);
        // For example, a path ending in "Evening.proj" yields "Evening".
        return Path.GetFileNameWithoutExtension(project.path);
    }

    public string Version => BLSoft.Utilities.ProductVersion;

    public long? GetCurrentShowId(DataInstance db)
    {
        // If reader.Read() finds no row, default gives null; a null column also stays null.
        return db.Query<long?>(@"SELECT current_theme FROM player WHERE player_name=@playerName"
                               , new[] { Tuple.Create("@playerName", (object) Settings.PlayerSettings.Name) }, 0
                               , (dataInstance, reader, offset, context) => reader.Read() ? reader.GetNullable<uint>(0) : default);
    }

    public dynamic GetCurrentShow(DataInstance db)
    {
        // LEFT JOINs keep the player row even without a current show, so the show, rundown and
        // project fields come back null instead of the row.
        var row = db.QuerySingle<dynamic>(@"SELECT S.ID as showId, S.name as showName, R.ID as setId, R.name as rundownName, PR.id as projectId, PR.name as projectName, PR.path as projectPath, L.name as currentLayout FROM player P
                        LEFT JOIN `show` S ON S.ID=P.current_theme
                        LEFT JOIN rundown_set R ON R.ID=S.rundown_setID
                        LEFT JOIN project PR ON PR.ID=S.projectID
                        LEFT JOIN project_layout L ON L.ID=P.current_layout
                        WHERE player_name=@playerName", new[] { Tuple.Create("@playerName", (object) Settings.PlayerSettings.Name) }, 0);
        // No player row of this name: there is no current show.
        if (row == null)
            return null;

        dynamic show = new CustomDynamic();
        show.id = row.showId;
        show.name = row.showName;
        show.layout = row.currentLayout;
        show.rundown = new
        {
            setId = row.setId,
            rundownName = row.rundownName
        };
        show.project = new
        {
            projectId = row.projectId,
            projectName = row.projectName,
            projectPath = row.projectPath
        };
        return show;
    }

    /// <summary>
    /// Get the id of the current project, or null if not found.
    /// </summary>
    public long? GetCurrentProjectId()
    {
        using (var db = GetDataInstance())
        {
            // The join sits in WHERE, so a player with no current show yields no row and null. The
            // instance is disposed once the query returns.
            return db.Query<long?>(@"SELECT S.projectID FROM player P, `show` S WHERE P.player_name=@playerName AND S.ID=P.current_theme"
                                   , new[] { Tuple.Create("@playerName", (object) Settings.PlayerSettings.Name) }, 0
                                   , (dataInstance, reader, i, context) => reader.Read() ? reader.GetNullable<uint>(0) : default);
        }
    }

    public async Task<Nancy.Response> GetRundownAsync(Nancy.Request request)
    {
        // Task.Run runs the synchronous GetRundown on the thread pool, off the caller's thread.
        return await Task.Run(() => GetRundown(request));
    }
}
