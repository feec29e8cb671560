/*
 * Delegating handler for an HttpClient pipeline that writes each request, then its response, to
 * the debug log, including bodies when present, and otherwise passes both through.
 */
using GenLib.Utils;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WeighbridgeModule.Utils
{
    public class HttpLoggingHandler : DelegatingHandler
    {
        public HttpLoggingHandler(HttpMessageHandler innerHandler)
        : base(innerHandler)
        {
        }

        private static readonly string LogSource = "HttpLoggingHandler";

        /// <summary>
        /// Logs HTTP requests/responses with Debug priority.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Logger.Debug(LogSource, "Request:");
            Logger.Debug(LogSource, request.ToString());
            if (request.Content != null)
            {
                Logger.Debug(LogSource, await request.Content.ReadAsStringAsync());
            }
            // An empty line closes each block so request and response entries stay apart in the
            // log.
            Logger.Debug(LogSource, string.Empty);

            // Forwarding waits until the request, body included, has been logged; the response
            // object from the inner handler is returned as is after logging.
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            Logger.Debug(LogSource, "Response:");
            Logger.Debug(LogSource, response.ToString());
            if (response.Content != null)
            {
                Logger.Debug(LogSource, await response.Content.ReadAsStringAsync());
            }
            Logger.Debug(LogSource, string.Empty);

            return response;
        }
    }
}
