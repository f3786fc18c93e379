using System;
using System.ServiceModel;
using System.Threading;
using Nancy.Hosting.Self;
using ReaderUtils;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{
/// <summary>
/// Provides the core logic to the PlayerServer.
/// </summary>
public partial class Instance : IDisposable
{
   #region Fields
   private string _graphicTemplate;
   private string _currentShowName;
   private DateTime? _currentShowStartTime;
   private DateTime? _currentShowEndTime;
   private string _nextShowName;
   private DateTime? _nextShowStartTime;
   private FileCache _cache;
   private ServiceHost lsHost;
   private NancyHost host;
   private CancellationTokenSource cancelToken;
   private ChameleonService service;
   #endregion Fields
   #region Properties
   /// <summary>
   /// Gets the Core settings.
   /// </summary>
   public CoreSettings Settings { get; }
   #endregion Properties
   #region Methods
   /// <summary>
   /// Updates the settings of the PlayerServer.
   /// </summary>
   /// <param name="settings">The new settings.</param>
   public void UpdateServer(CoreSettings settings)
   {
      // Only the flow fields are copied into the existing Settings object, so other CoreSettings
      // values passed in are ignored.
      Settings.FlowSettings.FlowUrl = settings.FlowSettings.FlowUrl;
      Settings.FlowSettings.User = settings.FlowSettings.User;
      Settings.FlowSettings.Password = settings.FlowSettings.Password;
      Settings.FlowSettings.Timeout = settings.FlowSettings.Timeout;
      // The cache is rebuilt after the copy so that it uses the new connection values.
      RebuildCache();
   }
   /// <summary>
   /// Validates if a Data Server meets the required version and is reachable.
   /// </summary>
   /// <param name="settings">The server settings.</param>
   /// <returns>A validation enumeration value.</returns>
   public DataServerValidation ValidateDataServer(CoreSettings settings)
   {
      try
      {
         using (NormeVex.SqlDataTools.DataInstance instance = GetDataInstance(settings))
         {
            // The null check covers the case where GetDataInstance returns null, which happens
            // when no FlowUrl is set or the preferences lack a database location or name.
            if (instance != null)
            {
               try
               {
                  // Only the highest version row is read, so one row at or above
                  // RequiredDataVersion is enough to pass. A missing or malformed value throws
                  // here and is reported as AuthenticationFailed, the same as a rejected login.
                  System.Version v = new System.Version(instance.QueryValue("SELECT version FROM smc_versions ORDER BY version DESC LIMIT 1") as string);
                  return v >= RequiredDataVersion ? DataServerValidation.Valid : DataServerValidation.UnsupportedVersion;
               }
               catch (Exception)
               {
                  return DataServerValidation.AuthenticationFailed;
               }
            }
            else
               return DataServerValidation.Unreachable;
         }
      }
      catch (Exception)
      {
         // Failures from outside the query land here, such as the FlowConnect preferences read, a
         // non-numeric DBPort, or opening the connection.
         return DataServerValidation.Unknown;
      }
   }
   /// <summary>
   /// Gets an instance to query the ST Data Server.
   /// </summary>
   /// <returns>A Data Instance of the ST Data Server.</returns>
   public NormeVex.SqlDataTools.DataInstance GetDataInstance() => GetDataInstance(Settings);
   /// <summary>
   /// Gets an instance to query the ST Data Server.
   /// </summary>
   /// <param name="settings">The new server settings to must validate against.</param>
   /// <returns>A Data Instance of the ST Data Server.</returns>
   public NormeVex.SqlDataTools.DataInstance GetDataInstance(CoreSettings settings)
   {
      // Returning null without contacting the service lets ValidateDataServer report Unreachable
      // when no URL has been set.
      if (settings.FlowSettings.FlowUrl == null) return null;
      var items = new ReaderUtils.FlowConnect(settings.FlowSettings.FlowUrl).GetPreferences();
      var location = items.GetValue("DBLocation");
      var name = items.GetValue("DBName");
      if (location == "" || name == "") return null;
      // A non-numeric DBPort preference makes Convert.ToInt32 throw, so callers get an exception
      // here and not a null.
      var port = Convert.ToInt32(items.GetValue("DBPort"));
      return new CoreDataInstance(this, location, port, "Player", "DB_PASSWORD_PLACEHOLDER", name, settings.FlowSettings.Timeout);
   }
   #endregion Methods
}
}
