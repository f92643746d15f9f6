using System.Threading;

namespace CyveTix.Repositories;

/// <summary>
/// Every call of a repository runs on its CancellationTokenSource, so Cancel stops all the calls in
/// flight. A cancelled source (by Cancel, or by a data source that gave up an upload) is replaced
/// when it is next asked for, so the calls after it run again.
/// </summary>
public abstract class BaseRepository : IBaseRepository
{
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    protected CancellationTokenSource CancellationTokenSource
    {
        get
        {
            if (_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource;
        }
    }

    public virtual void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }
}
