using SyncLib.Messaging.Messages.Request;
using System.Threading;
using System.Threading.Tasks;

namespace SyncLib.Messaging
{
    /// <summary>
    /// Sends a request message to the sync server and answers with its response message.
    /// </summary>
    public interface ISyncClient
    {
        Task<TResponse> Request<TResponse>(RequestMessage request, CancellationToken cancellationToken);
    }
}
