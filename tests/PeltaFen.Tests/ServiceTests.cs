/*
 * Drives the running service over HTTP against the True API server from ServiceFixture. Most tests
 * set Environment.CDNList to null or to hand-built hosts before calling, so each starts from a
 * known host list. Because that list is static and shared, these tests rely on the collection
 * running them one at a time.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using PeltaFen.Model;

namespace PeltaFen.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        private const string Sellable = "0104600000000017215SELL01";
        private readonly ServiceFixture fixture;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Posts a single code to the per-client route, the form most tests use; a client id with
        /// no entry in ClientTokens exercises the rejection branch.
        /// </summary>
        private async Task<SimpleMarkRequestResponse> CheckOne(string clientId, string code)
        {
            var response = await fixture.Client.PostAsJsonAsync($"api/v1/organization/{clientId}/CheckMark", new SimpleMarkRequest { code = code, fiscalDriveNumber = "9999078900001234" });
            return await response.Content.ReadFromJsonAsync<SimpleMarkRequestResponse>();
        }

        [Fact]
        public async Task EchoVersionAndSwagger()
        {
            Assert.Equal("OK", await fixture.Client.GetStringAsync("api/v1/echo"));
            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), await fixture.Client.GetStringAsync("api/v1/version"));

            using var swagger = JsonDocument.Parse(await fixture.Client.GetStringAsync("swagger/v1/swagger.json"));
            var paths = swagger.RootElement.GetProperty("paths").EnumerateObject().Select(p => p.Name);
            // Paths are sorted ordinally and compared as a whole, so adding or renaming any
            // endpoint breaks this assertion.
            Assert.Equal(new[] { "/api/v1/GetConnectionState", "/api/v1/echo", "/api/v1/organization/CheckMark", "/api/v1/organization/{ClientId}/CheckMark", "/api/v1/version" }, paths.Order(StringComparer.Ordinal));
        }

        [Fact]
        public async Task ConnectionStateHoldsMonitoredHosts()
        {
            Environment.CDNList = null;
            // Calling the monitoring pass directly with CDNList null makes it reload the host
            // list, which the stub builds from its own app.Urls; the expected order matches
            // TrueApi.Urls.
            Environment.CheckCdns(null);

            var hosts = await fixture.Client.GetFromJsonAsync<List<Model.Host>>("api/v1/GetConnectionState");
            Assert.Equal(fixture.TrueApi.Urls, hosts.Select(h => h.host));
            Assert.All(hosts, h => Assert.True(h.status == 0 && h.latency >= 0));

            // хост, который не отвечает, помечается -1
            var dead = new Model.Host { host = "http://127.0.0.1:1" };
            // Port 1 on loopback is expected to refuse the connection, so the next pass must mark
            // this host -1.
            Environment.CDNList.Add(dead);
            Environment.CheckCdns(null);
            Assert.Equal(-1, dead.status);
        }

        [Fact]
        public async Task CheckMarkPassesTrueApiResultThrough()
        {
            // список CDN пуст (служба запущена при недоступном API): он загружается, и проверка продолжается
            Environment.CDNList = null;

            var response = await fixture.Client.PostAsJsonAsync("api/v1/organization/CheckMark", new CheckMarkRequest
            {
                ClientId = "shop1",
                MarkRequest = new MarkRequest { codes = new[] { Sellable, "0104600000000017215UNKNWN" }, fiscalDriveNumber = "9999078900001234" }
            });
            var result = await response.Content.ReadFromJsonAsync<MarkRequestResponse>();

            Assert.Equal(0, result.code);
            Assert.False(string.IsNullOrEmpty(result.reqId));
            // Results come back in request order; the stub answers an unlisted cis with found =
            // false.
            Assert.Equal(new[] { Sellable, "0104600000000017215UNKNWN" }, result.codes.Select(c => c.cis));
            Assert.Equal(new[] { true, false }, result.codes.Select(c => c.found));
        }

        [Theory]
        [InlineData(Sellable, 0)]
        [InlineData("0104600000000017215UNKNWN", 8002)]
        [InlineData("0104600000000017215BADSTR", 8003)]
        [InlineData("0104600000000017215BADSIG", 8004)]
        [InlineData("0104600000000017215NOTCIR", 8005)]
        [InlineData("0104600000000017215NOTAPP", 8006)]
        [InlineData("0104600000000017215BLOCKD", 8008)]
        [InlineData("0104600000000017215SOLD01", 8009)]
        [InlineData("0104600000000017215EXPIRD", 8010)]
        public async Task SingleCodeAnswersReasonCode(string code, int expected)
        {
            Environment.CDNList = null;

            var result = await CheckOne("shop1", code);

            Assert.Equal(expected, result.code);
            // allowed must be true exactly when the reason code is 0, and state is filled for
            // every case, refusals included.
            Assert.Equal(expected == 0, result.allowed);
            Assert.NotNull(result.state);
        }

        [Fact]
        public async Task CheckMarkErrorBranches()
        {
            // Client id "unknown-shop" has no ClientTokens entry, and the test expects code 7000
            // for it.
            Assert.Equal(7000, (await CheckOne("unknown-shop", Sellable)).code);

            // With the only host already marked -1, no CDN is usable and the test expects 7001.
            Environment.CDNList = new() { new Model.Host { host = "http://127.0.0.1:1", status = -1 } };
            Assert.Equal(7001, (await CheckOne("shop1", Sellable)).code);

            // CDN, отвечающий 5xx, помечается -1, и запрос уходит на следующий
            var responder = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            responder.Run(context =>
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return Task.CompletedTask;
            });
            await responder.StartAsync();
            var failing = new Model.Host { host = responder.Urls.First(), status = 0, latency = 0 };
            // Latency 0 against 1 puts the 503 responder first, so the request reaches the working
            // server only by moving on past the failure.
            Environment.CDNList = new() { failing, new Model.Host { host = fixture.TrueApi.Urls.First(), status = 0, latency = 1 } };

            var result = await CheckOne("shop1", Sellable);
            await responder.StopAsync();

            Assert.True(result.allowed);
            // The failing host is flagged in place, so the shared list keeps the -1 after the
            // request.
            Assert.Equal(-1, failing.status);
        }
    }
}
