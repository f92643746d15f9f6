/*
 * Turns a ping exception into a PingResult, clears cookies and supplies a WebProxy.
 */
using System;
using System.Net;
using CyveTix.DataSources.DataModels;

namespace CyveTix.DataSources.Interfaces;

public interface IConnectionHelper
{
    PingResult HandlePingException(Exception ex);

    void RemoveCookies();

    WebProxy GetProxySettings();
}
