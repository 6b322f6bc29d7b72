/*
 * Turns a raw RestSharp response into a RemoteEndpointResponse, keeping its status code and
 * re-serializing the Meta and Data members of the JSON body into separate strings.
 */
using System;
using System.Net;
using AlbeLix.Models.Remote.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace AlbeLix.Models.Remote
{
    public class RemoteResponseParser
    {
        public RemoteResponseParser()
        {
        }

        public RemoteEndpointResponse Parse(IRestResponse rawRestResponse)
        {
            string metadataString = string.Empty;
            string dataString     = string.Empty;
            string content        = string.Empty;
            var    responseCode   = HttpStatusCode.Unused;

            // With no response at all, the result is status 500 with empty meta and data.
            if (rawRestResponse == null)
                return new RemoteEndpointResponse(Convert.ToInt32(HttpStatusCode.InternalServerError),
                                                  metadataString,
                                                  dataString);

            content      = rawRestResponse.Content;
            responseCode = rawRestResponse.StatusCode;

            // If the body is not a JSON object, Parse throws; the status code is still kept but
            // both parts come back empty.
            try
            {
                dynamic jsonObject        = JObject.Parse(rawRestResponse.Content);
                dynamic jsonMetadataPiece = jsonObject.Meta;
                dynamic jsonDataPiece     = jsonObject.Data;

                metadataString = JsonConvert.SerializeObject(jsonMetadataPiece);
                dataString     = JsonConvert.SerializeObject(jsonDataPiece);
            } catch
            {
                metadataString = string.Empty;
                dataString     = string.Empty;
            }

            /// Cleanup empty strings.
            if (string.Equals(metadataString, "null") || string.Equals(metadataString, "\"null\""))
                metadataString = string.Empty;

            // As with the meta check above, a missing or JSON-null member serializes to the text
            // null and the string "null" to its quoted form; either becomes empty.
            if (string.Equals(dataString, "null") || string.Equals(dataString, "\"null\""))
                dataString = string.Empty;

            // Headers from the raw response are not passed on, so Headers stays null.
            return new RemoteEndpointResponse(Convert.ToInt32(responseCode), metadataString, dataString);
        }
    }
}
