/*
 * Checks whether a URI answers a HEAD request and stores the answer in a process-wide flag. The
 * client times out after 5000 ms. Polly retries only HttpRequestException and
 * TaskCanceledException, waiting 1 s and then 3 s, so a call makes at most three attempts. When
 * the retries run out, the last exception reaches the catch blocks, which log it, set the flag
 * false and return false. Every call logs its total time, retries included.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class PingHelper
    {
        private static int PingTimeoutMilliseconds = 5000;
        /// <summary>
        /// Starts true, so code that reads it before the first check assumes connectivity. Each
        /// call overwrites it.
        /// </summary>
        public static bool IsInternetAvailable { get; set; } = true;

        public static async Task<bool> IsInternetAvailableAsync(string uri, ILoggerService loggerService, ITelemetryService telemetryService)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                using (var client = HttpClientBuilder.CreateClient(PingTimeoutMilliseconds, true))
                {
                    // A timeout surfaces as TaskCanceledException, so timeouts are retried too.
                    // Worst case is three 5 s timeouts plus 4 s of waiting, about 19 s. Error
                    // status codes return a response and are not retried.
                    var response = await Policy.Handle<Exception>(ex => ex is HttpRequestException || ex is TaskCanceledException).WaitAndRetryAsync(
                        new[]
                        {
                            TimeSpan.FromSeconds(1),
                            TimeSpan.FromSeconds(3)
                        },
                        (exception, timeSpan, retryCount, context) =>
                        {
                            loggerService.Log(exception, LogLevel.Error);
                            loggerService.Log($"Ping request failed. Waiting {timeSpan} seconds before next retry. Retry attempt {retryCount}", LogLevel.Info);
                        })
                        .ExecuteAsync(() => client.SendAsync(new HttpRequestMessage(HttpMethod.Head, uri)));

                    // Any non-2xx status, e.g. 404 or 503, counts as unavailable.
                    IsInternetAvailable = response.IsSuccessStatusCode;
                    return response.IsSuccessStatusCode;
                }
            }
            catch (WebException ex)
            {
                loggerService?.Log($"There is a problem with network connectivity when reaching API by URI '{uri}'", ex,
                    LogLevel.Error);
                IsInternetAvailable = false;
                return false;
            }
            catch (Exception ex)
            {
                // Only this path reports to telemetry. It also catches the exceptions rethrown
                // after retries run out.
                telemetryService.Notify(ex);
                loggerService?.Log($"There is a problem with network connectivity when reaching API by URI '{uri}'", ex,
                    LogLevel.Error);
                IsInternetAvailable = false;
                return false;
            }
            finally
            {
                watch.Stop();
                loggerService?.Log($"Ping took {watch.Elapsed.TotalSeconds} seconds", LogLevel.Info);
            }
        }

    }
}
