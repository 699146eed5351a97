// Stand-in for the licence (permission) service on 127.0.0.1. It answers the operations of the
// IPermissionService contract (Register, GetModules, CheckAccess, CheckFeatureAccess) as SOAP 1.1
// messages, the way a BasicHttpBinding client sends them, and refuses: no registration succeeds,
// no module is listed and every access is denied. Requests are logged to the console.
using System.Xml.Linq;

namespace PermissionService;

public sealed class PermissionServer : IAsyncDisposable
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Contract = "http://tempuri.org/";
    private static readonly XNamespace Types = "http://schemas.datacontract.org/2004/07/Brimeto.Rw.Permission";
    private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    private PermissionServer(WebApplication app)
    {
        App = app;
    }

    public WebApplication App { get; }

    /// <summary>The endpoint address for the setting BRIMETO_PERMISSION_SERVICE_URL.</summary>
    public Uri Address => new Uri(App.Urls.First().TrimEnd('/') + "/PermissionService");

    /// <summary>Starts the server on <paramref name="url"/> (port 0 picks a free port).</summary>
    public static async Task<PermissionServer> StartAsync(string url = "http://127.0.0.1:0")
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.MapPost("/PermissionService", Answer);
        await app.StartAsync();
        return new PermissionServer(app);
    }

    private static async Task<IResult> Answer(HttpRequest request)
    {
        var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
        var call = envelope.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
        if (call == null)
        {
            return Fault("No operation in the request");
        }

        var operation = call.Name.LocalName;
        Console.WriteLine($"{operation}: {string.Join(", ", call.Elements().Select(e => $"{e.Name.LocalName}={e.Value}"))} -> refused");
        var result = operation switch
        {
            "Register" => new XElement(Contract + "RegisterResult", "false"),
            "GetModules" => new XElement(Contract + "GetModulesResult",
                new XAttribute(XNamespace.Xmlns + "a", Types), new XAttribute(XNamespace.Xmlns + "i", Xsi)),
            "CheckAccess" or "CheckFeatureAccess" => new XElement(Contract + operation + "Result",
                new XAttribute(XNamespace.Xmlns + "a", Types), new XAttribute(XNamespace.Xmlns + "i", Xsi),
                new XElement(Types + "Mode", "Denied")),
            _ => null
        };
        if (result == null)
        {
            return Fault($"Unknown operation {operation}");
        }

        return Envelope(new XElement(Contract + operation + "Response", result), 200);
    }

    private static IResult Fault(string message) =>
        Envelope(new XElement(Soap + "Fault",
            new XElement("faultcode", "s:Client"),
            new XElement("faultstring", message)), 500);

    private static IResult Envelope(XElement body, int status)
    {
        var document = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", body));
        return Results.Text(document.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", statusCode: status);
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
