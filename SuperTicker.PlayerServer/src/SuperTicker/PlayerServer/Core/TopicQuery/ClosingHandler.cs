/*
 * Turns closing-institution rows into topic items. GetCommand builds a paged MySQL query for one
 * institution, GetParameters binds the requested subtopic id to @subtopicId, and ProcessSingle
 * wraps each returned row in a nested dynamic object. The subclasses shown here change only the
 * query, so their column aliases must keep the names ProcessSingle reads.
 */
using System;
using System.Collections.Generic;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class ClosingHandler : BaseHandler
    {
        public ClosingHandler(InstanceData instance) : base(instance) { }

        protected override string Topic
        {
            get { return "closings"; }
        }

        /// <summary>
        /// SQL_CALC_FOUND_ROWS lets a later FOUND_ROWS() report how many rows matched before LIMIT.
        /// The subtopic here is the institution's own name.
        /// </summary>
        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS C.ID, C.name, S.name as status, T.broadcastName as institutionType, C.name as subtopic
                                        FROM closing_institution C
                                        LEFT JOIN closing_status S ON S.ID=C.statusID
                                        LEFT JOIN closing_institution_type T ON C.typeID=T.ID
                                        WHERE C.ID=@subtopicId
                                        AND C.output
	                                    ORDER BY C.name
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new[] { new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId) };
        }

        /// <summary>
        /// Builds {type, closing{name, type, status}, topic, id, index}; the record fields must
        /// match the query aliases, for example status comes from closing_status.name.
        /// </summary>
        protected override object ProcessSingle(DataInstance db, int index, object context, dynamic record, List<string> assetList)
        {
            dynamic closing = new CustomDynamic();
            dynamic target = new CustomDynamic();

            target.type = "closings";
            target.closing = closing;
            target.topic = record.subtopic;
            target.id = record.ID;
            target.index = index;
            closing.name = record.name;
            closing.type = record.institutionType;
            closing.status = record.status;
            return target;
        }
    }
}
