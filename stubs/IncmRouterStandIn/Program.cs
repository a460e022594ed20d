// INCM and router stand-in (not INCM's ID issuer nor the secondary repository's router):
// a small HTTP server on 127.0.0.1 that does their work in memory. Addresses:
//   http://127.0.0.1:PORT/incm/auth    INCM's authentication ({auth}/token)
//   http://127.0.0.1:PORT/incm         INCM's services (id-issuer/services/...)
//   http://127.0.0.1:PORT/router/auth  the router's authentication
//   http://127.0.0.1:PORT/router       the router (by Message_Type)
//   dotnet run --project stubs/IncmRouterStandIn -- [--port 8081] [--incm-client incm] [--incm-secret incm-secret]
//       [--router-client router] [--router-secret router-secret] [--incm-token T] [--router-token T]
//       [--token-lifetime 3600] [--ui-credit 1000]
using System.Text;
using System.Text.Json.Nodes;
using IncmRouterStandIn;

var settings = new Dictionary<string, string>
{
    ["--port"] = "8081", ["--incm-client"] = "incm", ["--incm-secret"] = "incm-secret",
    ["--router-client"] = "router", ["--router-secret"] = "router-secret",
    ["--incm-token"] = "", ["--router-token"] = "", ["--token-lifetime"] = "3600", ["--ui-credit"] = "1000",
};
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!settings.ContainsKey(args[i])) throw new ArgumentException("unknown option " + args[i]);
    settings[args[i]] = args[i + 1];
}

var tokens = new Tokens(int.Parse(settings["--token-lifetime"]));
var clients = new Dictionary<string, (string Id, string Secret, string Fixed)>
{
    ["incm"] = (settings["--incm-client"], settings["--incm-secret"], settings["--incm-token"]),
    ["router"] = (settings["--router-client"], settings["--router-secret"], settings["--router-token"]),
};
var incm = new Incm(int.Parse(settings["--ui-credit"]));
var router = new Router();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:" + settings["--port"]);
var app = builder.Build();

app.MapPost("/{realm}/auth/token", async (string realm, HttpRequest req) =>
{
    if (!clients.TryGetValue(realm, out var client)) return Results.NotFound();
    string grant = req.Query["grant_type"];
    if (req.HasFormContentType) grant ??= (await req.ReadFormAsync())["grant_type"];
    string auth = req.Headers.Authorization.ToString();
    string credentials = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])) : "";
    if (credentials != client.Id + ":" + client.Secret)
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    if (grant != "client_credentials")
        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
    return Results.Json(new { access_token = tokens.Issue(realm), expires_in = tokens.Lifetime, token_type = "Bearer" });
});

app.MapPost("/{realm}/{**path}", async (string realm, string path, HttpRequest req) =>
{
    if (!clients.TryGetValue(realm, out var client)) return Results.NotFound();
    string auth = req.Headers.Authorization.ToString();
    string token = auth.StartsWith("Bearer ") ? auth[7..] : "";
    if (!(token.Length > 0 && token == client.Fixed) && !tokens.Valid(realm, token))
        return Results.Json(new { error = "invalid_token" }, statusCode: 401);

    var body = new MemoryStream();
    await req.Body.CopyToAsync(body);
    JsonObject message;
    try
    {
        message = JsonNode.Parse(body.ToArray()) as JsonObject ?? throw new FormatException();
    }
    catch (Exception)
    {
        return Answer.Error("", "INVALID_JSON", "The request is not a JSON object");
    }
    IResult result = realm == "incm" ? incm.Handle(path ?? "", message)
        : router.Handle(message, body.ToArray(), req.Headers["X-OriginalHash"].ToString());
    // one line a request: where it went, its Message_Type and the answer's status
    Console.WriteLine($"{realm}/{path} {Answer.Text(message, "Message_Type")} {(result as IStatusCodeHttpResult)?.StatusCode}");
    return result;
});

Console.WriteLine("INCM and router stand-in listening on http://127.0.0.1:" + settings["--port"]);
app.Run();
