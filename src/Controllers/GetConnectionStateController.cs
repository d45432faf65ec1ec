/*
 * Provides three GET diagnostic endpoints. They return the connection host list from
 * Environment.CDNList, the running assembly's version string, and a fixed echo reply. Each
 * endpoint logs the request and the reply it sends.
 */
using PeltaFen.Model;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace PeltaFen.Controllers
{
    /// <summary>
    ///! Контроллер "api/v1" для получения состояния подключения, версии и эхо-проверки
    /// </summary>
    [Route("api/v1")]
    [ApiController]
    public class GetConnectionStateController : ControllerBase
    {
        [HttpGet("GetConnectionState")]
        public List<Model.Host> GetConnectionState()
        {
            Log.Instance.Info(this, "Запрос от клиента: api/v1/GetConnectionState");

            try
            {
                // A failure while serializing the list for logging is ignored, and the list is
                // still returned below.
                Log.Instance.Info(this, "<< {0}", JArray.FromObject(Environment.CDNList).ToString());
            }
            catch { }
            return Environment.CDNList;
        }
        [HttpGet("version")]
        public String Version()
        {
            Log.Instance.Info(this, "Запрос от клиента: api/v1/version");

            // "-1" is returned when reading the assembly version throws, for example when the
            // version is null.
            String ver = "-1";
            try
            {
                ver = typeof(Program).Assembly.GetName().Version.ToString();
                Log.Instance.Info(this, "<< {0}", ver);
            }
            catch { }
            return (ver);
        }
        [HttpGet("echo")]
        public String echo()
        {
            Log.Instance.Info(this, "Запрос от клиента: api/v1/echo");

            Log.Instance.Info(this, "<< OK");
            return ("OK");
        }
    }
}
