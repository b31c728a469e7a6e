using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalnoMex.SoftwareEC.V3.WPF.Models;
using DalnoMex.SoftwareEC.V3.WPF.Service;
using Microsoft.AspNetCore.Builder;
using StoreServer;
using Xunit;

namespace DalnoMex.SoftwareEC.V3.WPF.Tests
{
    /// <summary>
    /// Starts the store stand-in on a free loopback port with a catalogue of its own, and points
    /// STORE_API at it before GetDataBase.Instance is first created.
    /// </summary>
    public sealed class StoreFixture : IAsyncLifetime
    {
        private WebApplication server;
        public string Address { get; private set; }

        public async Task InitializeAsync()
        {
            string catalog = Path.GetTempFileName();
            // One product, id 306, with a single version 1 priced 99 less 9 and a product discount
            // of 10; every price the tests expect follows from these figures.
            File.WriteAllText(catalog, """
                { "306": { "customServiceUrl": "cs", "downloadUrl": "dl", "courseUrl": "course", "discount": 10,
                  "versions": [ { "id": 1, "name": "年度版", "price": 99, "reduce": 9, "seconds": 100 } ],
                  "versionList": [ { "versionName": "V3", "downloadUrl": "v3", "description": "", "autoInstall": false } ] } }
                """);
            // Port 0 makes the OS choose a free port, and Build reads --Catalog as
            // app.Configuration["Catalog"].
            server = StoreServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--Catalog", catalog });
            await server.StartAsync();
            // Read after StartAsync so that the address carries the port actually bound.
            Address = server.Urls.First();
            Environment.SetEnvironmentVariable("STORE_API", Address + "/api/Client/");
        }

        public async Task DisposeAsync() => await server.DisposeAsync();
    }

    [CollectionDefinition("Store")]
    public class StoreCollection : ICollectionFixture<StoreFixture> { }

    [Collection("Store")]
    public class StoreApiTests(StoreFixture store)
    {
        private const string Telephone = "13800000000";

        private static GetDataBase Api => GetDataBase.Instance;

        private async Task Pay(string tradeNumber)
        {
            // Pay answers HTTP 200 even with Success false for an unknown trade number, so
            // EnsureSuccessStatusCode catches only transport or routing failures.
            using var client = new HttpClient();
            (await client.PostAsync($"{store.Address}/api/Client/Pay?tradeNumber={tradeNumber}", null)).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task VersionsOfKnownSoftwareAndCustomErrorForUnknown()
        {
            var result = await Api.GetVersionDataAsync(306);

            Assert.True(result.success);
            Assert.Equal("年度版", Assert.Single(result.data.versions).name);
            Assert.Equal("cs", result.data.customServiceUrl);
            // Id 1 is not in the catalogue, so the server answers 404, and the test expects
            // CustomHttpRequestException carrying that status.
            var error = await Assert.ThrowsAsync<HttpService.CustomHttpRequestException>(() => Api.GetVersionDataAsync(1));
            Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
        }

        [Fact]
        public async Task OrderIsPricedAndEmptyTelephoneFails()
        {
            var order = await Api.PostQRCodeDataAsync(Telephone, 1, 306);

            // CreateOrder sets price to version Price minus Reduce: 99 - 9 = 90.
            Assert.Equal(90, order.price);
            Assert.Contains(order.tradeNumber, order.payment);
            // The server answers an empty telephone with Success false, and the test expects
            // HttpRequestException for it.
            await Assert.ThrowsAsync<HttpRequestException>(() => Api.PostQRCodeDataAsync("", 1, 306));
        }

        [Fact]
        public async Task DiscountOrderIsCheaper()
        {
            var order = await Api.PostQRCodeDataAsync(Telephone, 1, 306);

            var discounted = await Api.PostDiscountOrderAsync(Telephone, order.tradeNumber);

            Assert.Equal(order.tradeNumber, discounted.tradeNumber);
            // The product discount of 10 comes off the price and adds to the reduction: 99 - 9 -
            // 10 = 80 and 9 + 10 = 19.
            Assert.Equal(80, discounted.price);
            Assert.Equal(19, discounted.reduce);
        }

        [Fact]
        public async Task PollingReturnsOncePaid()
        {
            var order = await Api.PostQRCodeDataAsync(Telephone, 1, 306);
            // The order is paid before polling starts, so CheckOrder already reports
            // purchaseCompleted true.
            await Pay(order.tradeNumber);

            var paid = await Api.GetCheckOrderDataAsync(Telephone, order.tradeNumber, CancellationToken.None);

            Assert.True(paid.purchaseCompleted);
            Assert.Equal("年度版", paid.versionName);
            Assert.Equal("V3", Assert.Single(paid.versionList).versionName);
        }

        [Fact]
        public async Task CancelledTokenEndsPollingOfUnpaidOrder()
        {
            // This order is never paid, so only the token can end the poll.
            var order = await Api.PostQRCodeDataAsync("13900000000", 1, 306);
            // Long enough for one poll to find the order unpaid.
            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(4));

            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => Api.GetCheckOrderDataAsync("13900000000", order.tradeNumber, cancel.Token));
        }

        [Fact]
        public async Task HistoryFindsPaidOrderAndFailsWithServerMessageForNone()
        {
            // CheckHistoryOrder matches only paid orders for a telephone; 13600000000 never
            // orders, so the second call gets Success false with the server's message.
            var order = await Api.PostQRCodeDataAsync("13700000000", 1, 306);
            await Pay(order.tradeNumber);

            var history = await Api.GetCheckHistoryOrderDataAsync("13700000000");

            Assert.True(history.purchaseCompleted);
            var error = await Assert.ThrowsAsync<Exception>(() => Api.GetCheckHistoryOrderDataAsync("13600000000"));
            Assert.False(string.IsNullOrEmpty(error.Message));
        }

        [Fact]
        public async Task VersionGivesNullWithNoServer()
        {
            // Binding port 0 and stopping at once gives a port that nothing listens on, so a
            // connection to it is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string storeApi = Environment.GetEnvironmentVariable("STORE_API");
            Environment.SetEnvironmentVariable("STORE_API", $"http://127.0.0.1:{port}/api/Client/");
            // The new GetDataBase is built while the variable points at the dead port; restoring
            // it right after keeps STORE_API at the fixture for anything that reads it later.
            var api = new GetDataBase();
            Environment.SetEnvironmentVariable("STORE_API", storeApi);

            // Here the test expects a failed connection to give null instead of throwing, unlike
            // the 404 case above.
            Assert.Null(await api.GetVersionDataAsync(306));
        }
    }
}
