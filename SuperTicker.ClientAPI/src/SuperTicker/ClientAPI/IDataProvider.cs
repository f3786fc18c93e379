/*
 * Contract exposing dynamic content items and their type, plus refresh, pop and as-run reporting
 * calls.
 */
using System;
using System.Collections.Generic;

namespace SuperTicker.ClientAPI
{
    public interface IDataProvider
    {
        List<dynamic> Content { get; }
        string ContentType { get; }
        void Refresh(bool async = true);
        void Pop();
        void ProcessAsRun(string type, long id, long channelId, DateTime start, DateTime end);
    }
}
