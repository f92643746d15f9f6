/*
 * Session contract with a Logout that returns a bool, a ForceLogout, and a handler for
 * CalvetroAuthenticationException.
 */
using CyveTix.Exceptions;
using System.Threading.Tasks;
namespace CyveTix.DataSources.Interfaces;

public interface IConnection
{
    Task<bool> Logout();

    Task ForceLogout();

    Task HandleAuthenticationException(CalvetroAuthenticationException authEx);
}
