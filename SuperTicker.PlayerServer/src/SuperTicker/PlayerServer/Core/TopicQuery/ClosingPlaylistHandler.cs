/*
 * Lists the closing institutions in one closing playlist, inheriting parameter binding and row
 * shaping from ClosingHandler, with each row's topic set to the playlist name.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class ClosingPlaylistHandler : ClosingHandler
    {
        public ClosingPlaylistHandler(InstanceData instance) : base(instance) { }

        protected override string Topic
        {
            get { return "closings"; }
        }

        /// <summary>
        /// Rows are joined through closing_playlist_item, so an institution appears once per
        /// matching item. Higher priority comes first, then name, so priority 5 sorts before 2 and
        /// ties are alphabetical.
        /// </summary>
        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS C.ID, C.name, S.name as status, T.broadcastName as institutionType, P.name as subtopic
	                                    FROM closing_institution C
                                        LEFT JOIN closing_playlist_item I ON C.ID=I.institutionID
                                        LEFT JOIN closing_playlist P ON P.ID=I.playlistID
                                        LEFT JOIN closing_status S ON S.ID=C.statusID
                                        LEFT JOIN closing_institution_type T ON C.typeID=T.ID
                                        WHERE I.playlistID=@subtopicId
                                        AND C.output
                                        ORDER BY I.priority DESC, C.name
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }
    }
}
