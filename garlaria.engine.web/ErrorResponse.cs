/*
 * A JSON error body holding a numeric HTTP status and a message. The constructor stores the enum's
 * integer value, so HttpStatusCode.NotFound becomes 404.
 */
using System.Net;
using Newtonsoft.Json;

namespace garlaria.engine.web
{
    public class ErrorResponse
    {
        public ErrorResponse()
        {
        }

        public ErrorResponse(HttpStatusCode code, string message)
        {
            Code = (int)code;
            Message = message;
        }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
