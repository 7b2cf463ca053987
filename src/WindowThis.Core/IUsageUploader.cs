using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WindowThis.Core;

/// <summary>
/// Uploads batches of usage events to the opt-in usage endpoint.
/// </summary>
public interface IUsageUploader
{
    /// <summary>
    /// An empty list is passed through as is; the shown contract does not reject it.
    /// </summary>
    Task UploadBatchAsync(
        IReadOnlyList<UsageEvent> events,
        CancellationToken cancellationToken = default);
}
