/*
 * Abstracts the transport that sends one request message and awaits a response of the type the
 * caller names.
 */
using SyncLib.Messaging.Messages.Request;
using System.Threading;
using System.Threading.Tasks;

namespace SyncLib.Messaging
{
    public interface ISyncClient
    {
        Task<TResponse> Request<TResponse>(RequestMessage request, CancellationToken cancellationToken);
    }
}
