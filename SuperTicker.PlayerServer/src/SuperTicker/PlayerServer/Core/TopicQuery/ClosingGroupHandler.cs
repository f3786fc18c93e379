/*
 * Lists the closing institutions that belong to one closing group. It reuses the parent handler's
 * parameter binding and row shaping and changes only the query. Each row's topic becomes the
 * group's broadcast name.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class ClosingGroupHandler : ClosingHandler
    {
        public ClosingGroupHandler(InstanceData instance) : base(instance) { }

        protected override string Topic
        {
            get { return "closings"; }
        }

        /// <summary>
        /// Because G.ID is tested in WHERE, institutions with no group never match despite the LEFT
        /// JOIN. Matching rows come back sorted by name.
        /// </summary>
        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS C.ID, C.name, S.name as status, T.broadcastName as institutionType, G.broadcastName as subtopic
                                        FROM closing_institution C
                                        LEFT JOIN closing_group G ON G.ID=C.groupID
                                        LEFT JOIN closing_status S ON S.ID=C.statusID
                                        LEFT JOIN closing_institution_type T ON C.typeID=T.ID
                                        WHERE G.ID=@subtopicId
                                        AND C.output
	                                    ORDER BY C.name
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }
    }
}
