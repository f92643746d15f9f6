/*
 * Checks that Cancel cancels the token handed out so far and replaces it with a fresh one for
 * later calls.
 */
using System.Threading;
using CyveTix.Repositories;
using Xunit;

namespace CyveTix.Tests;

public class BaseRepositoryTests
{
    private class Repository : BaseRepository
    {
        /// <summary>
        /// Exposes the protected token source so the test can hold the token from before the
        /// cancel.
        /// </summary>
        public CancellationToken Token => CancellationTokenSource.Token;
    }

    [Fact]
    public void CancelStopsCallsInFlightAndLaterCallsRunAgain()
    {
        var repository = new Repository();
        var inFlight = repository.Token;

        repository.Cancel();

        Assert.True(inFlight.IsCancellationRequested);
        Assert.False(repository.Token.IsCancellationRequested);
    }
}
