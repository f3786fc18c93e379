using System.Dynamic;
using NormeVex;
using SuperTicker.Library;
using SuperTicker.Library.HomeLibrary;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core {
    internal partial class LeagueHandler : BaseHandler {
    }
}
