/*
 * Runs a RestSharp request synchronously under its own timeout and measures the elapsed time. Send
 * starts the asynchronous call, blocks for up to timeout milliseconds, and returns the response
 * with latency in milliseconds. On timeout, transport exception or any other error, it logs a
 * warning, sets latency to -1 and returns null. Callers therefore check only for null.
 */
using RestSharp;
using System.Diagnostics;
using System.Net.Sockets;

namespace PeltaFen
{
    public static class RestClientService
    {
        public static RestResponse Send(RestClient restClient, RestRequest request, out long latency, double timeout = 30000)
        {
            try
            {
                Log.Instance.Debug("RestClientService", $"Запрос {request.Method}: {restClient.BuildUri(request)}");

                using var cts = new CancellationTokenSource();
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                var task = restClient.ExecuteAsync(request, cts.Token);

                try
                {
                    // On timeout the token is cancelled to stop the pending call. The
                    // TimeoutException is not an AggregateException, so it bypasses the handler
                    // below and reaches the outer catch.
                    if (!task.Wait(TimeSpan.FromMilliseconds(timeout)))
                    {
                        cts.Cancel();
                        throw new TimeoutException("Запрос " + request.Resource + " : превышено время ожидания ответа от сервера");
                    }
                }
                catch (AggregateException ex)
                {
                    foreach (Exception exception in ex.InnerExceptions)
                    {
                        Log.Instance.Warn("RestClientService", exception, $"Ошибка при выполнении запроса {exception}");
                    }

                    // Only the first inner exception is rethrown. All of them were logged above.
                    throw ex.InnerExceptions.First();
                }

                Log.Instance.Debug("RestClientService", $"Ответ от сервера: {request.Resource} — {task.Result.StatusCode}");

                // HTTP error statuses still arrive here as a response object with latency set.
                // Null is returned only for failures that throw.
                if (task.IsCompleted)
                {
                    latency = stopwatch.ElapsedMilliseconds;
                    return task.Result;
                }
                else
                {
                    throw new TimeoutException("Истекло время ожидания ответа");
                }
            }
            catch (Exception ex)
            {
                latency = -1;
                Log.Instance.Warn("RestClientService", ex, "Ошибка при выполнении запроса.");
                return null;
            }
        }
    }
}
