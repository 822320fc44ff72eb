/*
 * Replaceable factory that AitRequest calls for its client; by default it builds a new,
 * unconfigured AitRestClient on every call.
 */
using System;

namespace RalviDor.Core
{
    public static class HttpClientFactory
    {
        public static Func<AitRestClient> Get { get; set; }

        static HttpClientFactory()
        {
            Get = () => new AitRestClient();
        }
    }
}
