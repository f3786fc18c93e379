/*
 * Declares the one-way callback the service uses to send an as-run report identifier to the
 * client.
 */
using System.ServiceModel;

namespace Chameleon.API
{
    public interface IChameleonCallback
    {
        [OperationContract(IsOneWay = true)]
        void AsRunReport(string id);
    }
}
