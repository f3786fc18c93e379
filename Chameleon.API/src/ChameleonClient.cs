/*
 * Wraps a WCF duplex channel to the IChameleon service, so a caller can send commands and also
 * receive AsRunReport callbacks through the IChameleonCallback it supplies. The two factories
 * build either a named-pipe client on the local machine or a TCP client for a given host and port.
 * Both wrap the callback in an InstanceContext before reaching the public constructor. That
 * constructor opens the channel at once, so a returned client is already open; if opening fails it
 * aborts and rethrows. Every IChameleon method then forwards its arguments unchanged to the
 * channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Chameleon.API
{
    public class ChameleonClient : DuplexClientBase<IChameleon>, IChameleon
    {
        /// <summary>
        /// A port callers can pass to CreateTcpClient, which takes the port as an argument rather
        /// than reading this value.
        /// </summary>
        public const int DefaultPort = 8108;

        public const string DefaultPipe = "chameleon.WCF";

        public const string DefaultEndpoint = "chameleon.tcp.WCF";                

        /// <summary>
        /// Channel is the typed proxy the base class creates; each forwarding method below calls
        /// through it.
        /// </summary>
        public IChameleon Proxy => Channel;        

        public static ChameleonClient CreatePipedClient(IChameleonCallback callback)
        {
            var remote = new EndpointAddress($"{Uri.UriSchemeNetPipe}://localhost/{DefaultPipe}");
            return new ChameleonClient(callback, new NetNamedPipeBinding(), remote);
        }

        public static ChameleonClient CreateTcpClient(IChameleonCallback callback, string serverAddress, int serverPort)
        {
            var address = $"{Uri.UriSchemeNetTcp}://{serverAddress}:{serverPort}/{DefaultEndpoint}";
            // Transport security is switched off here, so the service endpoint needs a matching
            // binding for the channel to open.
            var binding = new NetTcpBinding { Security = { Mode = SecurityMode.None } };
            var remote = new EndpointAddress(address);

            return new ChameleonClient(callback, binding, remote);
        }

        /// <summary>
        /// The InstanceContext is how the duplex base class delivers messages the service sends
        /// back to the callback object.
        /// </summary>
        protected ChameleonClient(IChameleonCallback callback, Binding binding, EndpointAddress remoteAddress)
            : this(new InstanceContext(callback), binding, remoteAddress)
        {
        }

        /// <summary>
        /// Opens the channel during construction, so callers need no separate Open call before
        /// using the client.
        /// </summary>
        public ChameleonClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        {
            try
            {
                // Open client
                Open();
            }
            catch (Exception ex)
            {
                // Opening failed: the client is let go and the cause reaches the caller
                Console.WriteLine(ex.Message);
                // Abort rather than Close, because Close on a channel that failed to open would
                // itself throw.
                Abort();
                throw;
            }            
        }

        public void Clear(string projectName, string templateName)
        {
            // The null-conditional call makes each forwarding method do nothing, with no error, if
            // Channel is null.
            Proxy?.Clear(projectName, templateName);
        }

        public void ClearAll(string projectName, bool animate)
        {
            Proxy?.ClearAll(projectName, animate);
        }

        public void ClearAll(IEnumerable<string> projectNames, bool animate)
        {
            // Reaches the service operation named ClearAllMultiple, as the contract renames this
            // overload.
            Proxy?.ClearAll(projectNames, animate);
        }

        public void LoadProject(string projectName)
        {
            Proxy?.LoadProject(projectName);
        }

        public void LoadProjects(IEnumerable<string> projectNames)
        {
            Proxy?.LoadProjects(projectNames);
        }

        public void SetOffline(string projectName, string templateName)
        {
            Proxy?.SetOffline(projectName, templateName);
        }

        public void SetOnline(string assetName, string projectName, string templateName, IDictionary<string, TagData> tags, bool keepOnline)
        {
            Proxy?.SetOnline(assetName, projectName, templateName, tags, keepOnline);
        }

        public void SetOnline(string assetName, string projectName, string templateName,
            IDictionary<string, TagData> tags, IDictionary<string, string> aliases, bool keepOnline)
        {
            // Reaches the service operation named SetOnlineWithAlias, as the contract renames this
            // overload.
            Proxy?.SetOnline(assetName, projectName, templateName, tags, aliases, keepOnline);
        }

        public void UnloadProject(string projectName)
        {
            Proxy?.UnloadProject(projectName);
        }

        public void UnloadProjects(IEnumerable<string> projectNames)
        {
            Proxy?.UnloadProjects(projectNames);
        }

        public void Update(string projectName, string templateName, IDictionary<string, TagData> tags)
        {
            Proxy?.Update(projectName, templateName, tags);
        }
    }
}
