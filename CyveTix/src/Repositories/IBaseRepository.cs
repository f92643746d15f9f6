/*
 * Repository contract with a single Cancel method that returns nothing.
 */
namespace CyveTix.Repositories;

public interface IBaseRepository
{
    void Cancel();
}
