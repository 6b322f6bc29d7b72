/*
 * Describes a request to a remote endpoint: a route, a table of string values, and an optional
 * access token and extra headers, all fixed at construction. Equality and hashing use only the
 * route and the value table, so two requests that differ only in token or headers compare equal.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlbeLix.Models.Remote.Models
{
    public class RemoteEndpointRequest
    {
        public RemoteEndpointRequest(string                       route,
                                     Dictionary<string, string>   values,
                                     string                       accessToken       = null,
                                     Dictionary<string, string>   additionalHeaders = null)
        {
            AdditionalHeaders = additionalHeaders;
            Route             = route;
            Values            = values;
            AccessToken       = accessToken;
        }

        public string                      Route      { get; private set; }
        public string                      AccessToken    { get; private set; }
        public Dictionary<string, string>  Values         { get; private set; }
        public Dictionary<string, string>  AdditionalHeaders { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as RemoteEndpointRequest;

            if (other == null)
                return false;

            bool dicMatch = false;

            // Tables match when they have the same key count and every key maps to an
            // ordinal-equal value in the other, in any order; for example {a:1, b:2} equals {b:2,
            // a:1}. A null table matches only another null table.
            if (Values != null && other.Values != null)
                dicMatch = Values.Keys.Count == other.Values.Keys.Count &&
                           Values.Keys.All(k => other.Values.ContainsKey(k) && string.Equals(Values[k], other.Values[k]));
            else
                dicMatch = Values == null && other.Values == null;

            bool routeMatch = string.Equals(Route, other.Route);

            return dicMatch && routeMatch;
        }

        /// <summary>
        /// Mixes the route and the value table's keys and values, as Equals compares them, with the
        /// multiplier 7, starting from 13. A null or blank route is skipped.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;

            if (!string.IsNullOrWhiteSpace(Route))
                hash = (hash * 7) + Route.GetHashCode();

            if (Values != null)
                hash = (hash * 7) + Values.Aggregate(0, (sum, pair) => sum ^ pair.Key.GetHashCode() ^ (pair.Value?.GetHashCode() ?? 0));

            return hash;
        }
    }
}
