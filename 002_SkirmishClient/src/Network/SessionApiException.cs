/*
 * Exception holding a numeric status code and the server's error text, which also becomes the
 * exception message.
 */
using System;

namespace Skirmish.Client.Network;

public class SessionApiException : Exception
{
    public int StatusCode { get; }
    public string ServerError { get; }

    public SessionApiException(int statusCode, string serverError)
        : base(serverError)
    {
        StatusCode = statusCode;
        ServerError = serverError;
    }
}
