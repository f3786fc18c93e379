/*
 * Declares the WCF contract shared by client and service: commands to bring templates online or
 * offline, update or clear their tags, and load or unload projects. IChameleonCallback is the
 * channel back to the client.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Chameleon.API
{
    [ServiceContract(CallbackContract = typeof(IChameleonCallback))]
    public interface IChameleon
    {
        /// <summary>
        /// Without IsOneWay, operations are request-reply, so each call waits for the service to
        /// answer.
        /// </summary>
        [OperationContract]
        void SetOnline(
            string assetName,
            string projectName,
            string templateName,
            IDictionary<string, TagData> tags,
            bool keepOnline);

        /// <summary>
        /// WCF needs a unique name for each operation, so overloads get explicit Name values that
        /// the service side must share.
        /// </summary>
        [OperationContract(Name = "SetOnlineWithAlias")]
        void SetOnline(string assetName, string projectName, string templateName,
            IDictionary<string, TagData> tags, IDictionary<string, string> aliases, bool keepOnline);

        [OperationContract]
        void SetOffline(string projectName, string templateName);

        [OperationContract]
        void Update(string projectName, string templateName, IDictionary<string, TagData> tags);

        [OperationContract]
        void Clear(string projectName, string templateName);

        [OperationContract(Name = "ClearAllSingle")]
        void ClearAll(string projectName, bool animate);

        [OperationContract(Name = "ClearAllMultiple")]
        void ClearAll(IEnumerable<string> projectNames, bool animate);

        [OperationContract]
        void LoadProject(string projectName);

        [OperationContract]
        void LoadProjects(IEnumerable<string> projectNames);

        [OperationContract]
        void UnloadProject(string projectName);

        [OperationContract]
        void UnloadProjects(IEnumerable<string> projectNames);
    }
}
