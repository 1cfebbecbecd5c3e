// Stand-in for Pathoschild.Http.FluentClient (not served by the package registry): the ApiException
// that an HTTP call throws for an unsuccessful answer, with the answer's status.
using System;
using System.Net;
using System.Net.Http;

namespace Pathoschild.Http.Client
{
    public interface IResponse
    {
        HttpStatusCode Status { get; }
    }

    public class Response : IResponse
    {
        public Response(HttpResponseMessage message)
        {
            Message = message;
        }

        public HttpResponseMessage Message { get; }
        public HttpStatusCode Status => Message.StatusCode;
    }

    public class ApiException : Exception
    {
        public ApiException(IResponse response, string message) : base(message)
        {
            Response = response;
        }

        public IResponse Response { get; }
    }
}
