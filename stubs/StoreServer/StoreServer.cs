// Stand-in for the store's server: the five Client API calls that GetDataBase makes, over a
// catalogue read from JSON, with orders kept in memory. It takes no real payment: an order stays
// unpaid until POST Pay?tradeNumber= marks it paid, which only tests and runs that stand for a
// customer's payment call.
using System.Text.Json;

namespace StoreServer;

public static class StoreServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string catalogPath = app.Configuration["Catalog"] ?? Path.Combine(AppContext.BaseDirectory, "catalog.json");
        var catalog = JsonSerializer.Deserialize<Dictionary<int, Software>>(File.ReadAllText(catalogPath), JsonSerializerOptions.Web)!;
        var orders = new List<Order>();

        Order? Find(Func<Order, bool> match)
        {
            lock (orders) return orders.LastOrDefault(match);
        }

        var api = app.MapGroup("/api/Client");
        api.MapGet("Version", (int softwareId) => catalog.TryGetValue(softwareId, out var software)
            ? Results.Ok(new Reply(true, "", new { software.Versions, software.CustomServiceUrl }))
            : Results.NotFound(new Reply(false, "未知的软件", null)));

        api.MapPost("CreateOrder", (OrderRequest request, HttpRequest http) =>
        {
            var version = catalog.GetValueOrDefault(request.SoftwareId)?.Versions.FirstOrDefault(v => v.Id == request.VersionId);
            if (string.IsNullOrEmpty(request.Telephone) || version == null)
            {
                return new Reply(false, "手机号或版本无效", null);
            }
            var order = new Order(Guid.NewGuid().ToString("N"), request.SoftwareId, version, request.Telephone,
                version.Price - version.Reduce, version.Reduce);
            lock (orders) orders.Add(order);
            return new Reply(true, "", OrderData(order, http));
        });

        api.MapPost("GetDiscountOrder", (DiscountRequest request, HttpRequest http) =>
        {
            var order = Find(o => o.TradeNumber == request.TradeNumber && o.Telephone == request.Telephone && !o.Paid);
            if (order == null)
            {
                return new Reply(false, "没有可优惠的订单", null);
            }
            decimal discount = catalog[order.SoftwareId].Discount;
            order.Price = order.Version.Price - order.Version.Reduce - discount;
            order.Reduce = order.Version.Reduce + discount;
            return new Reply(true, "", OrderData(order, http));
        });

        api.MapGet("CheckOrder", (string telephone, string tradeNumber) =>
        {
            var order = Find(o => o.TradeNumber == tradeNumber && o.Telephone == telephone);
            return order == null ? new Reply(false, "订单不存在", null) : new Reply(true, "", CheckData(order));
        });

        api.MapGet("CheckHistoryOrder", (string telephone) =>
        {
            var order = Find(o => o.Telephone == telephone && o.Paid);
            return order == null ? new Reply(false, "没有已支付的订单", null) : new Reply(true, "", CheckData(order));
        });

        api.MapPost("Pay", (string tradeNumber) =>
        {
            var order = Find(o => o.TradeNumber == tradeNumber);
            if (order == null)
            {
                return new Reply(false, "订单不存在", null);
            }
            order.Paid = true;
            return new Reply(true, "", null);
        });

        object CheckData(Order order)
        {
            var software = catalog[order.SoftwareId];
            return new
            {
                purchaseCompleted = order.Paid, software.DownloadUrl, software.CustomServiceUrl,
                versionName = order.Version.Name, software.CourseUrl, software.VersionList
            };
        }

        return app;
    }

    private static object OrderData(Order order, HttpRequest http)
    {
        string host = $"{http.Scheme}://{http.Host}";
        return new
        {
            payment = $"{host}/api/Client/Pay?tradeNumber={order.TradeNumber}",
            order.Price, order.Reduce,
            data = $"{host}/qrcode/{order.TradeNumber}.png",
            order.TradeNumber
        };
    }
}

public record Reply(bool Success, string Message, object? Data);
public record OrderRequest(int SoftwareId, int VersionId, string? Telephone);
public record DiscountRequest(string Telephone, string TradeNumber);
public record Version(int Id, string Name, decimal Price, decimal Reduce, int Seconds);
public record VersionItem(string VersionName, string DownloadUrl, string Description, bool AutoInstall);
public record Software(string CustomServiceUrl, string DownloadUrl, string CourseUrl, decimal Discount,
    List<Version> Versions, List<VersionItem> VersionList);

public class Order(string tradeNumber, int softwareId, Version version, string telephone, decimal price, decimal reduce)
{
    public string TradeNumber { get; } = tradeNumber;
    public int SoftwareId { get; } = softwareId;
    public Version Version { get; } = version;
    public string Telephone { get; } = telephone;
    public decimal Price { get; set; } = price;
    public decimal Reduce { get; set; } = reduce;
    public bool Paid { get; set; }
}
