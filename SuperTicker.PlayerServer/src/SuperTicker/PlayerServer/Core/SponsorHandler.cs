/*
 * Supplies the sponsor topic's hooks to BaseHandler: the SQL text, the bound parameters, the sort
 * column and the conversion of each result row into a packet. Both queries read the sponsor table
 * filtered by the subtopic id bound as @subtopicId. ProcessSingle then turns each row into a
 * "sponsor" packet.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Process the requests for sponsor tags.
    /// </summary>
    internal class SponsorHandler : BaseHandler
    {
        public SponsorHandler(InstanceData instance) : base(instance)
        {
        }

        public override string Topic { get { return "sponsor"; } }

        #region Constants

        protected override string IdTableShorthand { get { return "C"; } }
        /// <summary>
        /// Returns the table alias so the format strings stay short. GetOrderBy and
        /// GetHandlerCommand both rely on it matching the alias in the FROM clause.
        /// </summary>
        protected string C { get { return IdTableShorthand; } }

        #endregion

        protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
        {
            return @"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
								FROM sponsor T
								WHERE T.ID=@subtopicId";
        }

        protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new[]
            {
                // ReSharper disable once RedundantCast
                new Tuple<string, object>("@subtopicId", subtopicId)
            };
        }

        protected override string GetOrderBy()
        {
            // With the alias "C", this yields "C.ID".
            return string.Format("{0}.ID", C);
        }

        protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
        {
            // With C = "C", this expands to "SELECT ... C.ID as sponsorId, C.name as name FROM
            // sponsor C WHERE C.ID=@subtopicId". ProcessSingle reads the sponsorId column alias.
            return string.Format(
                       @"SELECT SQL_CALC_FOUND_ROWS {0}.ID as sponsorId, {1}.name as name
						FROM sponsor {2}
						WHERE {3}.ID=@subtopicId", C, C, C, C);
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            // The parameter name must match the @subtopicId placeholder in GetHandlerCommand.
            return new[]
            {
                // ReSharper disable once RedundantCast
                new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
            };
        }

        /// <summary>
        /// Wraps one sponsor row as a "sponsor" packet at the given index, with its media and
        /// custom fields placed under the sponsor member.
        /// </summary>
        protected override dynamic ProcessSingle(NormeVex.SqlDataTools.DataInstance db, int index, dynamic context, dynamic record, System.Collections.Generic.List<string> assetList)
        {
            dynamic packet = new NormeVex.CustomDynamic();
            dynamic fullRecord = new NormeVex.CustomDynamic();
            // Initialize results
            packet.sponsor = fullRecord;
            // The sponsor member is attached before this block, so a failure here still returns a
            // packet with whatever fields were already set.
            try
            {
                // Copy Necessary Fields
                packet.type = "sponsor";
                packet.id = record.sponsorId;
                packet.index = index;

                /*** Load Media ***/
                fullRecord.media = GetAssociatedMedia(context.request, db, "sponsor", "ID", record.sponsorId, assetList, null);
                GetDynamicFields(fullRecord, context.request, db, "sponsor_tag", "sponsorID", record.sponsorId);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the caller receives a partially
                // filled packet.
                BLSoft.ErrorLog.Log("WrapSponsor", e);
            }

            return packet;
        }
    }
}
