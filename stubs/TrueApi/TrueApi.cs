// Заглушка (stand-in) True API национальной системы маркировки: не настоящий сервис, а его малая рабочая
// замена для локального запуска и тестов PeltaFen. Отдаёт только те маршруты и поля, которые читает служба.
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace PeltaFen.Stubs
{
    public class TrueApi
    {
        /// <summary>
        /// Число обработанных запросов и их суммарное время (миллисекунды) для avgTimeMs
        /// </summary>
        private static long Requests, TotalMs;

        public static async Task Main(string[] args)
        {
            await Build(args).RunAsync();
        }

        /// <summary>
        /// Сборка приложения заглушки: ключи X-API-KEY из настроек, коды маркировки из codes.json
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
            string[] tokens = app.Configuration.GetSection("Tokens").Get<string[]>();
            JsonArray marks = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "codes.json"))).AsArray();

            app.Use(async (context, next) =>
            {
                if (!tokens.Contains(context.Request.Headers["X-API-KEY"].ToString()))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(new { code = 401, description = "Неверный или отсутствующий X-API-KEY" });
                    return;
                }

                Stopwatch stopwatch = Stopwatch.StartNew();
                await next();
                Interlocked.Increment(ref Requests);
                Interlocked.Add(ref TotalMs, stopwatch.ElapsedMilliseconds);
            });

            app.MapGet("/api/v4/true-api/cdn/info", () => new { code = 0, description = "ok", hosts = app.Urls.Select(u => new { host = u }) });

            app.MapGet("/api/v4/true-api/cdn/health/check", () => new { code = 0, description = "ok", avgTimeMs = TotalMs / Math.Max(Requests, 1) });

            app.MapPost("/api/v4/true-api/codes/check", (CodesRequest request) => new
            {
                code = 0,
                description = "ok",
                codes = request.codes.Select(c => marks.FirstOrDefault(m => (string)m["cis"] == c)?.DeepClone() ?? new JsonObject { ["cis"] = c, ["found"] = false }),
                reqId = Guid.NewGuid().ToString(),
                reqTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            });

            return app;
        }

        /// <summary>
        /// Запрос проверки кодов маркировки
        /// </summary>
        public record CodesRequest(string[] codes, string fiscalDriveNumber);
    }
}
