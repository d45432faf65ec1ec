/*
 * Starts the True API server from Stubs.TrueApi.Build, writes peltafen.cfg aimed at its first
 * address, then boots the service through WebApplicationFactory. The file must be written before
 * the host starts, and the wait at the end lets the first monitoring pass fill
 * Environment.CDNList.
 */
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;

namespace PeltaFen.Tests
{
    /// <summary>
    /// Заглушка True API на двух портах loopback и служба, запущенная через Program.Main
    /// с peltafen.cfg, указывающим на заглушку
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public WebApplication TrueApi { get; }
        public WebApplicationFactory<Program> Factory { get; }
        public HttpClient Client { get; }

        public ServiceFixture()
        {
            // Port 0 gives two OS-chosen free ports; TrueApi.Urls holds the real addresses only
            // after StartAsync.
            TrueApi = Stubs.TrueApi.Build(new[] { "--urls", "http://127.0.0.1:0;http://127.0.0.1:0" });
            TrueApi.StartAsync().Wait();

            var config = new Configuration
            {
                ApiHost = TrueApi.Urls.First(),
                Timeout = 5000,
                HealthTimer = 600000,
                ClientTokens = new() { new Configuration.ClientToken { ClientId = "shop1", Token = "token-shop1" } }
            };
            using (FileStream fs = File.Create(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "peltafen.cfg")))
            {
                new XmlSerializer(typeof(Configuration)).Serialize(fs, config);
            }

            Factory = new WebApplicationFactory<Program>();
            // SpinUntil gives up after ten seconds and its result is ignored, so a slow start
            // shows up as failing tests, not here.
            Client = Factory.CreateClient();

            // первый проход таймера мониторинга CDN: список загружен и хосты проверены
            SpinWait.SpinUntil(() => Environment.CDNList?.All(h => h.latency > 0) == true, 10000);
        }

        public void Dispose()
        {
            Factory.Dispose();
            TrueApi.StopAsync().Wait();
        }
    }

    /// <summary>
    /// xUnit runs classes in one collection serially with one shared fixture, which matters because
    /// the tests rewrite the static Environment.CDNList.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
