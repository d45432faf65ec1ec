/*
 * Starts the service: it logs startup, loads configuration and starts CDN monitoring through
 * Environment.Init, then builds an ASP.NET Core host with controllers and Swagger that can run as
 * a Windows service.
 */
using Microsoft.Extensions.Hosting.WindowsServices;

namespace PeltaFen
{
    public class Program
    {
        public static Configuration Config { get; set; }

        public static async Task Main(string[] args)
        {
            Log.Instance.Info("Program", string.Empty);
            Log.Instance.Info("Program", $"Запуск службы...");

            Environment.Init();

            // When running as a Windows service, the content root is pinned to the application
            // base directory. Otherwise the default applies.
            var options = new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = WindowsServiceHelpers.IsWindowsService()
                    ? AppContext.BaseDirectory : default
            };

            var builder = WebApplication.CreateBuilder(options);

            builder.Services.AddControllers();
            builder.Services.AddEndpointsApiExplorer();

            // Each port opens only when configured above zero. The HTTPS port receives a newly
            // generated self-signed certificate on every start, so clients see a different
            // certificate after each restart.
            builder.WebHost.ConfigureKestrel((context, serverOptions) =>
            {
                if (Environment.Config.ServicePortNoSsl > 0) serverOptions.ListenAnyIP(Environment.Config.ServicePortNoSsl);
                if (Environment.Config.ServicePort > 0) serverOptions.ListenAnyIP(Environment.Config.ServicePort,
                    listenOptions => { listenOptions.UseHttps(new Secure().buildSelfSignedServerCertificate("NEWPC", "PeltaFen", "<pfx-password>")); });
            });
            builder.WebHost.UseKestrel();
            builder.Services.AddSwaggerGen();
            builder.Host.UseWindowsService();

            var app = builder.Build();

            app.UseSwagger();
            app.UseSwaggerUI();

            app.UseHttpsRedirection();
            app.UseAuthorization();
            app.MapControllers();

            await app.RunAsync();

        }
    }
}
