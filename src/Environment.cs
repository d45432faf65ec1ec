/*
 * Keeps process-wide state: the loaded configuration and a list of CDN hosts that a timer
 * refreshes and health-checks. Init loads the configuration and, only on success, starts a timer
 * that calls CheckCdns at once and then every HealthTimer milliseconds. CheckCdns fetches the host
 * list from ApiHost when it is empty, then probes each host and writes status and latency back
 * onto the shared Host objects. CheckMark picks the healthy host with the lowest latency and sends
 * the client's codes there with that client's key. It moves on to another host after throttling or
 * server errors.
 */
using PeltaFen.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Text.Json.Serialization;

namespace PeltaFen
{
    public static class Environment
    {
        /// <summary>
        /// Stays null until Init runs. The request methods below dereference it for ClientTokens,
        /// ApiHost and Timeout, so Init must run first.
        /// </summary>
        public static Configuration Config { get; set; }

        /// <summary>
        /// Доступные CDN
        /// </summary>
        public static List<Model.Host> CDNList { get; set; }

        /// <summary>
        /// Таймер для проверки доступности CDN
        /// </summary>
        private static Timer CheckCdnTimer;

        /// <summary>
        /// Инициализация окружения
        /// </summary>
        public static void Init()
        {
            Config = new Configuration();
            if (!Config.InitConfig())
            {
                // On failure Config stays an unfilled instance and no timer starts, so CDN lookups
                // happen only on demand from CheckMark.
                Log.Instance.Info("Program", Config.LastException);
                return;
            }

            // A due time of 0 runs the first check immediately on a thread-pool thread. Storing
            // the timer in a static field keeps it referenced so it is not collected.
            CheckCdnTimer = new Timer(CheckCdns, null, 0, Config.HealthTimer);
        }

        /// <summary>
        /// Таймер для проверки доступности CDN
        /// </summary>
        /// <param name="state"></param>
        public static void CheckCdns(object state)
        {
            // An empty or missing list triggers a fetch first. The second null test covers a fetch
            // that did not succeed and left CDNList unset.
            if (CDNList == null || CDNList.Count == 0)
            {
                ReloadCdnList(state);
            }

            if (CDNList == null)
            {
                return;
            }

            // Hosts are probed one after another on the timer thread, each with Send's default
            // 30000 ms timeout.
            foreach(Model.Host host in CDNList)
            {
                CdnHealthCheck(host);
            }
        }

        /// <summary>
        /// Загрузка списка CDN
        /// </summary>
        /// <param name="state"></param>
        private static void ReloadCdnList(object state)
        {
            // Uses the key of the first configured client. If that key is blank, nothing is
            // requested and CDNList keeps its previous value.
            string api_key = Config.ClientTokens.FirstOrDefault()?.Token;

            if (!string.IsNullOrWhiteSpace(api_key))
            {
                using RestClient restClient = new RestClient(Config.ApiHost);
                RestRequest restRequest = new RestRequest($"/api/v4/true-api/cdn/info", Method.Get);

                restRequest.AddHeader("X-API-KEY", api_key);

                RestResponse response = RestClientService.Send(restClient, restRequest, out var latency);
                if (response != null)
                {
                    if (response.IsSuccessful)
                    {
                        try
                        {
                            var result = JsonConvert.DeserializeObject<Cdninfo>(response.Content);
                            Log.Instance.Debug("Environment.ReloadCdnList()", "<< {0}", JObject.FromObject(result).ToString());

                            // The list is replaced only when the API reports code 0 together with
                            // a hosts array. Any other reply keeps the previous list.
                            if (result.code == 0 && result.hosts != null)
                            {
                                CDNList = result.hosts;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.Debug("Environment.ReloadCdnList()", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Проверка здоровья CDN
        /// </summary>
        /// <param name="host"></param>
        private static void CdnHealthCheck(Model.Host host)
        {
            string api_key = Config.ClientTokens.FirstOrDefault()?.Token;

            if (!string.IsNullOrWhiteSpace(api_key))
            {
                using RestClient restClient = new RestClient(host.host);
                RestRequest restRequest = new RestRequest($"/api/v4/true-api/cdn/health/check", Method.Get);

                restRequest.AddHeader("X-API-KEY", api_key);

                RestResponse response = RestClientService.Send(restClient, restRequest, out var latency);
                if (response != null)
                {
                    if (response.IsSuccessful)
                    {
                        try
                        {
                            var result = JsonConvert.DeserializeObject<CdnHealth>(response.Content);
                            Log.Instance.Debug("Environment.CdnHealthCheck()", "<< {0}", JObject.FromObject(result).ToString());

                            // A host counts as usable only when this code is 0, the value
                            // CheckMark filters on. Latency is the round-trip time in milliseconds
                            // measured by Send.
                            host.status = result.code;
                            host.latency = latency;
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.Debug("Environment.ReloadCdnList()", ex);
                            // A body that cannot be parsed, a non-success status, or no response
                            // at all each set status to -1. CheckMark then skips the host until a
                            // later probe returns code 0.
                            host.status = -1;
                        }
                    }
                    else
                    {
                        host.status = -1;
                    }
                }
                else
                {
                    host.status = -1;
                }
            }
        }

        /// <summary>
        /// Returns the CDN's answer for the client's codes, or a locally built result in these
        /// cases: 7000 when the client id has no key; 7001 when no host has status 0; -1 with an
        /// empty description when no response arrived.
        /// </summary>
        public static MarkRequestResponse CheckMark(CheckMarkRequest request)
        {
            MarkRequestResponse result = new()
            {
                code = -1,
                description = string.Empty
            };

            // Unlike the CDN list and health calls, the key here is matched by the request's
            // ClientId. An unknown id yields null and leads to the 7000 reply.
            string api_key = Config.ClientTokens.Where(t => t.ClientId == request.ClientId).FirstOrDefault()?.Token;

            if (string.IsNullOrWhiteSpace(api_key))
            {
                Log.Instance.Info("Environment.CheckMark()", "User token not found");
                return new MarkRequestResponse()
                {
                    code = 7000,
                    description = "User token not found"
                };
            }

            // поиск CDN
            if(CDNList == null || CDNList.Count == 0)
            {
                ReloadCdnList(null);

                if (CDNList == null || CDNList.Count == 0)
                {
                    Log.Instance.Info("Environment.CheckMark()", "No CDN available");
                    return new MarkRequestResponse()
                    {
                        code = 7001,
                        description = "No CDN available"
                    };
                }

                // After a successful reload the method starts over and now takes the else branch
                // with the fresh list.
                return CheckMark(request);
            }
            else
            {
                // Example: hosts with status 0 and latencies 40 and 15, plus one with status -1,
                // select the 15 ms host. MinBy gives null when no host has status 0.
                var cdn = CDNList.Where(c => c.status == 0).MinBy(h => h.latency);

                if (cdn == null)
                {
                    Log.Instance.Info("Environment.CheckMark()", "No CDN available");
                    return new MarkRequestResponse()
                    {
                        code = 7001,
                        description = "No CDN available"
                    };
                }

                using RestClient restClient = new RestClient(cdn.host);
                RestRequest restRequest = new RestRequest("/api/v4/true-api/codes/check", Method.Post);

                restRequest.AddHeader("X-API-KEY", api_key);
                Log.Instance.Debug("Environment.CheckMark()", ">> {0}", JObject.FromObject(request.MarkRequest).ToString());
                restRequest.AddParameter("application/json", request.MarkRequest, ParameterType.RequestBody);

                // Unlike the health probes, this call waits for the configured Timeout rather than
                // Send's 30000 ms default.
                RestResponse response = RestClientService.Send(restClient, restRequest, out var latency, Config.Timeout);

                if (response == null)
                {
                    return result;
                }

                if (response.IsSuccessful)
                {
                    try
                    {
                        var r = JsonConvert.DeserializeObject<MarkRequestResponse>(response.Content);
                        Log.Instance.Debug("Environment.CheckMark()", "<< {0}", JObject.FromObject(r).ToString());

                        return r;
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Debug("Environment.CheckMark()", ex);
                    }
                }
                else
                {
                    int code = (int)response.StatusCode;

                    // HTTP 429 or a status from 500 to 598 marks this host as down and calls
                    // CheckMark again. That call picks the next-fastest host with status 0, or
                    // returns 7001 once none remain.
                    if (code == 429 || // Too many requests
                        (code >= 500 && code < 599)) // 5xx
                    {
                        cdn.status = -1;
                        return CheckMark(request);
                    }

                    // Other error statuses may still carry a body in the response format. Only if
                    // that body fails to parse are the HTTP status code and RestSharp's error
                    // message returned.
                    try
                    {
                        var r = JsonConvert.DeserializeObject<MarkRequestResponse>(response.Content);
                        Log.Instance.Debug("Environment.CheckMark()", "<< {0}", JObject.FromObject(r).ToString());
                        return r;
                    }
                    catch (Exception)
                    {
                        result.code = code;
                        result.description = response.ErrorMessage;
                    }
                }
            }

            // Reached after a 2xx reply whose body failed to parse, which gives code -1 and an
            // empty description.
            return result;
        }
    }
}
