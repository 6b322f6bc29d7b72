/*
 * Holds the outcome of a remote call: a numeric status code, the meta and data parts as JSON text,
 * and optional headers, plus a retry-after value that stays settable after construction.
 */
using System.Collections.Generic;
using RestSharp;

namespace AlbeLix.Models.Remote.Models
{
    public class RemoteEndpointResponse
    {
        public RemoteEndpointResponse(int responseCode, string meta, string data, IList<Parameter> headers = null)
        {
            ResponseCode = responseCode;
            Meta         = meta;
            Data         = data;
            Headers      = headers;
        }

        public int ResponseCode { get; private set; }
        public string Meta { get; private set; }
        public string Data { get; private set; }
        public IList<Parameter> Headers { get; private set; }
        public object RetryAfterDateTime { get; set; }
    }
}
