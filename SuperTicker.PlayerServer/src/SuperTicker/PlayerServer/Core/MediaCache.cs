/*
 * Sets up a file cache under the common application data folder, named after the database location
 * and name read from preferences fetched through a flow connection.
 */
using ReaderUtils;
using System;
using System.IO;

namespace SuperTicker.PlayerServer.Core {
    class MediaCache : NormeVex.FileCache{
        public MediaCache(string flowUrl)
        {
            var cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BLSoft.Utilities.CompanyName, BLSoft.Utilities.ProductName, "cache");

            var connect = new FlowConnect(flowUrl);
            var settings = connect.GetPreferences();
            string dbLocation = settings.GetValue("DBLocation");
            string dbName = settings.GetValue("DBName");

            // A DBLocation of "srv" and DBName of "main" give "srv_main".
            string cacheIndexName = dbLocation + "_" + dbName;
            // Passes a cutoff of thirty days before the current local time.
            base.Rebuild(cachePath, cacheIndexName, DateTime.Now.Subtract(TimeSpan.FromDays(30)));
        }
    }
}
