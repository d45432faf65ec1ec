/*
 * Exposes two POST endpoints that check marking codes through Environment.CheckMark. The batch
 * route passes the request through and returns the result as it comes back. The per-client route
 * wraps one code and a fiscal drive number into the same request shape, then turns the first
 * per-code result into a single allowed or denied answer with a numeric code and text. Both routes
 * log the incoming body as JSON.
 */
using PeltaFen.Model;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace PeltaFen.Controllers
{
    /// <summary>
    ///! Контроллер "api/v1/organization/ClientID/CheckMark" для проверки КМ
    /// </summary>
    [Route("api/v1/organization")]
    [ApiController]
    public class CheckMarkController : ControllerBase
    {
        /// <summary>
        ///! API 4.1.1
        /// </summary>
        /// <param name="request">Запрос </param>
        /// <returns>Описание метода CheckMark([FromBody] CheckMarkRequest request)</returns>
        [HttpPost("CheckMark")]
        public MarkRequestResponse CheckMark(CheckMarkRequest request)
        {
            try
            {
                // Any failure while serializing or logging the request is swallowed, so logging
                // cannot prevent the check from running.
                Log.Instance.Info(this, "Запрос от клиента:/r/n /api/v1/organization/CheckMark\r\n {0}", JObject.FromObject(request).ToString());
            }
            catch { }

            // No per-code interpretation is done here; the caller receives the full check result.
            return Environment.CheckMark(request);
        }



        [HttpPost("{ClientId}/CheckMark")]
        public SimpleMarkRequestResponse CheckMark(String ClientId, [FromBody] SimpleMarkRequest markRequest)
        {
            try
            {
                Log.Instance.Info(this, "Запрос от клиента:/r/n /api/v1/organization/{0}/CheckMark\r\n{1}", ClientId, JObject.FromObject(markRequest).ToString());
            }
            catch { }
            // The client id is taken from the route. The single code becomes a one-element codes
            // array, so the batch check path is reused for one mark.
            CheckMarkRequest request = new CheckMarkRequest { ClientId = ClientId, MarkRequest = new MarkRequest { codes = new string[] { markRequest.code }, fiscalDriveNumber = markRequest.fiscalDriveNumber } };
            var checkResult = Environment.CheckMark(request);
            // allowed starts as false, so every outcome except the final success branch denies the
            // sale. The request id and timestamp are copied from the check result on every path.
            SimpleMarkRequestResponse response = new SimpleMarkRequestResponse
            {
                allowed = false,
                code = checkResult.code,
                reqId = checkResult.reqId,
                reqTimestamp = checkResult.reqTimestamp
            };
            if (checkResult.code != 0)
            {
                // A non-zero code from the check is passed through with its own description, and
                // no state is filled in.
                response.description = checkResult.description;
            }
            else
                if ((checkResult.codes == null) || (checkResult.codes.Length == 0))
                {
                    // A successful check that returns no per-code entries (null or empty) is still
                    // reported as a failure, with code 8001.
                    response.code = 8001;// Результаты проверки КМ отсутствуют
                    response.description = "Результаты проверки КМ отсутствуют";
                }
                else
                {
                    // Only the first entry is read, which matches the one code sent. Any further
                    // entries are ignored.
                    var mark = checkResult.codes[0];
                    response.message = mark.message;
                    // The raw flags are copied into state whatever the verdict, so a caller can
                    // see every flag even when a single error code is reported.
                    response.state = new SimpleMarkResultEntry
                    {
                        found = mark.found,
                        verified = mark.verified,
                        valid = mark.valid,
                        realizable = mark.realizable,
                        utilised = mark.utilised,
                        isBlocked = mark.isBlocked,
                        isOwner = mark.isOwner,
                        expireDate = mark.expireDate,
                        sold = mark.sold,
                        mrp = mark.mrp
                    };
                    // The checks run in a fixed order, and the first failing condition decides the
                    // code. For example, a mark that is both not found and sold reports 8002, not
                    // 8009.
                    if (!mark.found)
                    {
                        response.code = 8002;// Код не найден
                        response.description = "Код не найден";
                    }
                    else
                        if (!mark.valid)
                        {
                            response.code = 8003;// Структура не валидная
                            response.description = "Структура не валидная";
                        }
                        else
                            if (!mark.verified)
                            {
                                response.code = 8004;// Проверка крипто-подписи завершилась с ошибкой
                                response.description = "Проверка крипто-подписи завершилась с ошибкой";
                            }
                            else
                                if (!mark.realizable)
                                {
                                    response.code = 8005;// КИ в статусе, отличном от «В обороте»
                                    response.description = "КИ в статусе, отличном от «В обороте»";
                                }
                                else
                                    if (!mark.utilised)
                                    {
                                        response.code = 8006;// КИ не нанесён
                                        response.description = "КИ не нанесён";
                                    }
                                    else
                                        if (mark.isBlocked)
                                        {
                                            response.code = 8008;// Розничная продажа продукции заблокирована по решению ОГВ
                                            response.description = "Розничная продажа продукции заблокирована по решению ОГВ";
                                        }
                                        else
                                            if (mark.sold)
                                            {
                                                response.code = 8009;// Товар выведен из оборота
                                                response.description = "Товар выведен из оборота";
                                            }
                                            else
                                                if (DateTime.TryParse(mark.expireDate, out var expireDate)
                                                    && expireDate < DateTime.Now.Date)
                                                {
                                                    // An expireDate that is missing or cannot be parsed
                                                    // does not block the sale. The date is compared with
                                                    // today's local date, so a product that expires
                                                    // today is still allowed.
                                                    response.code = 8010;// Срок годности товара истёк
                                                    response.description = "Срок годности товара истёк";
                                                }
                                                else
                                                {
                                                    // This is reached only when found, valid, verified,
                                                    // realizable and utilised are all true, the mark is
                                                    // neither blocked nor sold, and it has not expired.
                                                    response.allowed = true;
                                                    response.code = 0;// Товар разрешен к продаже
                                                    response.description = "Товар разрешен к продаже";
                                                }

                }

            // Unlike the request log, this call is not wrapped in try/catch.
            Log.Instance.Info(this, "<< {0}", JObject.FromObject(response).ToString());
            return (response);

        }
    }
}
