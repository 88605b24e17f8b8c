// Stand-in for the TV service that TelvoZo calls under API_URL.DOMAIN (/api/v4/...): release, config, playlist,
// channel, TV guide, accounts (register, login, logout, forgot-password, change-password), favourites, subscriptions,
// payment and feedback. Regions, categories, packs and channels with their daily programme lists come from data.json,
// read at start; accounts, tokens (sent back by the app as X-token), favourites and feedback live in memory. Billing is
// not rebuilt: payment creates a payment that is never paid and subscriptions list no paid pack. /archive/... stands in
// for the archive stream server behind url_archive: it redirects to the channel's stream, and any other path under it
// to the same path beside the stream. Every answer allows any origin (the player page's origin is opaque).
// Run: dotnet run --project stubs/TvService [--urls URL]
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
var regions = data["regions"].Deserialize<List<Region>>();
var channels = data["channels"].Deserialize<List<Ch>>();
var basePacks = data["packs"].AsArray().Where(p => (bool?)p["is_base"] == true).Select(p => (int)p["id"]).ToList();
string[] weekdays = { "Воскресенье", "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота" };

var users = new ConcurrentDictionary<string, User>(StringComparer.OrdinalIgnoreCase);
var tokens = new ConcurrentDictionary<string, User>();
var favorites = new ConcurrentDictionary<int, HashSet<int>>();
var feedback = new ConcurrentQueue<object>();
var lastUserId = 0;

long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
DateTime Today(int tz) => DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(tz)).Date;
User CurrentUser(HttpRequest r) => tokens.GetValueOrDefault(r.Headers["X-token"].ToString());
HashSet<int> Favs(User u) => favorites.GetOrAdd(u.Id, _ => new HashSet<int>());
List<int> FavList(User u) { var f = Favs(u); lock (f) return f.OrderBy(i => i).ToList(); }
object Fail(string message, params string[] errors) => new { success = false, message, errors, data = (object)null };

// The channel's daily programme list laid over the channel's own days (its stimezone); each programme ends where the next begins.
List<(long start, long stop, Prog p)> Slots(Ch c, DateTime from, DateTime to)
{
    var starts = new List<(long, Prog)>();
    for (var d = from; d <= to.AddDays(1); d = d.AddDays(1))
        foreach (var p in c.programmes)
            starts.Add((new DateTimeOffset(d + TimeSpan.Parse(p.start, CultureInfo.InvariantCulture), TimeSpan.FromHours(c.stimezone)).ToUnixTimeSeconds(), p));
    return starts.Zip(starts.Skip(1), (a, b) => (a.Item1, b.Item1, a.Item2)).ToList();
}

object Programme(Ch c, (long start, long stop, Prog p) s) => new
{
    epg_id = c.our_id * 1_000_000 + (int)(s.start / 60 % 1_000_000),
    timestart = (int)s.start, timestop = (int)s.stop, title = s.p.title, desc = s.p.desc, cdnvideo = 0, rating = s.p.rating
};

object Channel(Ch c, HttpRequest r, User u)
{
    var archive = c.day_archive > 0 ? $"{r.Scheme}://{r.Host}/archive/{c.address}/" : null;
    var slots = Slots(c, Today(c.stimezone).AddDays(-1), Today(c.stimezone).AddDays(1));
    var now = Now();
    var i = slots.FindIndex(s => s.start <= now && now < s.stop);
    return new
    {
        c.our_id, c.name_ru, stream = new { common = c.stream, sound = (string)null, cdn = (string)null, archive },
        url_archive = archive, c.address, @public = c.pack.All(basePacks.Contains), c.image, tvprogram = 1, is_foreign = false,
        c.region_code, sort = c.our_id, with_archive = c.day_archive > 0, c.day_archive, c.is_federal, categories = new[] { c.category },
        c.category, promo = false, fav = u != null && FavList(u).Contains(c.our_id), hasEpg = true, hidden = false,
        current = slots.Skip(i).Select(s => Programme(c, s)), c.pack, c.stimezone
    };
}

JsonArray Packs() => new(data["packs"].AsArray().Select(p =>
{
    var pack = p.DeepClone().AsObject();
    pack["pack_id"] = (int)p["id"];
    pack["paid"] = false;
    pack["channels"] = JsonSerializer.SerializeToNode(channels.Where(c => c.pack.Contains((int)p["id"]))
        .Select(c => new { id = c.our_id, c.name_ru, name_en = c.name_ru, c.address, c.image }));
    return (JsonNode)pack;
}).ToArray());

object Account(User u, string message)
{
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = u;
    return new { success = true, message, errors = Array.Empty<string>(), data = new { token, user_id = u.Id, hard_id = u.HardId } };
}

object FavoriteAnswer(User u) => new { success = true, message = "", errors = Array.Empty<string>(), data = FavList(u) };

app.Use((ctx, next) =>
{
    ctx.Response.Headers["Access-Control-Allow-Origin"] = "*";
    return next(ctx);
});

app.MapGet("/api/v4/release", () => data["release"].DeepClone());

app.MapGet("/api/v4/config", (HttpRequest r) =>
{
    var u = CurrentUser(r);
    var cfg = data["config"].DeepClone().AsObject();
    cfg["logged"] = u != null;
    cfg["user_id"] = u?.Id;
    cfg["email"] = u?.Email;
    cfg["hard_id"] = u?.HardId ?? "";
    cfg["user_has_or_had_packs"] = false;
    cfg["regions"] = data["regions"].DeepClone();
    cfg["categories"] = data["categories"].DeepClone();
    cfg["packs"] = Packs();
    return cfg;
});

app.MapGet("/api/v4/playlist", (HttpRequest r, int? tz, int? region) =>
{
    var zone = tz ?? regions.FirstOrDefault(x => x.code == region)?.tz.FirstOrDefault() ?? 3;
    var u = CurrentUser(r);
    var list = channels.Where(c => c.is_federal || c.region_code == region).Select(c => Channel(c, r, u)).ToList();
    return new
    {
        channels = list, valid = (int)Now() + 3600, source = "tvservice-stub", total = list.Count, paid_packs = Array.Empty<object>(),
        cacheKey = $"playlist-{region}-{zone}", limit = 0, page = 1, tag = (object)null, utimezone = zone
    };
});

app.MapGet("/api/v4/channel", (HttpRequest r, int id, int? region) =>
{
    // A user who never chose a channel asks for id 0 and gets the first federal one, as does one whose channel is not in the region.
    var c = channels.FirstOrDefault(x => x.our_id == id && (x.is_federal || x.region_code == region))
        ?? (id == 0 || channels.Any(x => x.our_id == id) ? channels.FirstOrDefault(x => x.is_federal) : null);
    return c == null ? Results.NotFound(Fail("Канал не найден")) : Results.Json(Channel(c, r, CurrentUser(r)));
});

app.MapGet("/api/v4/epg/{address}", (string address, int? epg_from, int? tz) =>
{
    var c = channels.FirstOrDefault(x => x.address == address);
    if (c == null)
        return Results.NotFound(Fail("Канал не найден"));
    var zone = TimeSpan.FromHours(tz ?? 3);
    var today = Today(tz ?? 3);
    var from = today.AddDays(epg_from ?? 0);
    var to = today.AddDays(3);
    var days = Slots(c, from.AddDays(-2), to.AddDays(2))
        .GroupBy(s => DateTimeOffset.FromUnixTimeSeconds(s.start).ToOffset(zone).Date)
        .Where(g => g.Key >= from && g.Key <= to)
        .Select(g => new
        {
            date = g.Key.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
            title = $"{weekdays[(int)g.Key.DayOfWeek]}, {g.Key:dd.MM}",
            data = g.Select(s => Programme(c, s)),
            current = g.Key == today
        });
    return Results.Json(new { epgCacheKey = $"epg-{address}-{epg_from}-{tz}", epg = days, source = "tvservice-stub" });
});

app.MapPost("/api/v4/register", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    string email = f["email"].ToString().Trim(), password = f["password"].ToString();
    var errors = new List<string>();
    if (!email.Contains('@') || !email.Contains('.')) errors.Add("Некорректный email");
    if (password.Length < 6) errors.Add("Пароль должен содержать не менее 6 символов");
    if (password != f["confirmPassword"]) errors.Add("Пароли не совпадают");
    if (f["confirmRules"] != "1") errors.Add("Необходимо принять условия пользовательского соглашения");
    if (errors.Count > 0) return Fail(errors[0], errors.ToArray());
    var u = new User(Interlocked.Increment(ref lastUserId), email, password, Guid.NewGuid().ToString());
    return users.TryAdd(email, u) ? Account(u, "Регистрация прошла успешно") : Fail("Пользователь с таким email уже зарегистрирован");
});

app.MapPost("/api/v4/login", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    return users.TryGetValue(f["email"].ToString().Trim(), out var u) && u.Password == f["password"]
        ? Account(u, "Вы вошли в аккаунт") : Fail("Неверный email или пароль");
});

app.MapGet("/api/v4/logout", (HttpRequest r) =>
    tokens.TryRemove(r.Headers["X-token"].ToString(), out _)
        ? new { success = true, message = "Вы вышли из аккаунта", errors = Array.Empty<string>(), data = (object)null }
        : Fail("Вы не авторизованы"));

app.MapPost("/api/v4/forgot-password", async (HttpRequest r) =>
{
    var email = (await r.ReadFormAsync())["email"].ToString().Trim();
    return users.ContainsKey(email)
        ? new { success = true, message = $"Инструкция по восстановлению пароля отправлена на {email}", errors = Array.Empty<string>(), data = (object)null }
        : Fail("Пользователь с таким email не найден");
});

app.MapPost("/api/v4/change-password", async (HttpRequest r) =>
{
    var u = CurrentUser(r);
    if (u == null) return Fail("Вы не авторизованы");
    var f = await r.ReadFormAsync();
    var password = f["password"].ToString();
    var errors = new List<string>();
    if (f["oldPassword"] != u.Password) errors.Add("Неверный текущий пароль");
    if (password.Length < 6) errors.Add("Пароль должен содержать не менее 6 символов");
    if (password != f["repeatPassword"]) errors.Add("Пароли не совпадают");
    if (errors.Count > 0) return Fail(errors[0], errors.ToArray());
    u.Password = password;
    return new { success = true, message = "Пароль изменён", errors = Array.Empty<string>(), data = (object)null };
});

app.MapGet("/api/v4/favorite-list", (HttpRequest r) =>
    CurrentUser(r) is User u ? FavoriteAnswer(u) : new { success = false, message = "Вы не авторизованы", errors = Array.Empty<string>(), data = new List<int>() });

app.MapPost("/api/v4/favorite", async (HttpRequest r) =>
{
    var u = CurrentUser(r);
    if (u == null) return Fail("Вы не авторизованы");
    var f = await r.ReadFormAsync();
    if (!int.TryParse(f["id"], out var id) || channels.All(c => c.our_id != id)) return Fail("Канал не найден");
    var set = Favs(u);
    lock (set)
    {
        if (f["action"] == "add") set.Add(id);
        else if (f["action"] == "remove") set.Remove(id);
        else return Fail("Неизвестное действие");
    }
    return FavoriteAnswer(u);
});

// The app's own favourites: every channel id found in any form field (one per field or comma-separated) is added.
app.MapPost("/api/v4/sync-favorite", async (HttpRequest r) =>
{
    var u = CurrentUser(r);
    if (u == null) return Fail("Вы не авторизованы");
    var ids = (await r.ReadFormAsync()).SelectMany(kv => kv.Value).SelectMany(v => v.Split(',', ' ', '[', ']'))
        .Select(s => int.TryParse(s, out var id) ? id : 0).Where(id => channels.Any(c => c.our_id == id));
    var set = Favs(u);
    lock (set) set.UnionWith(ids);
    return FavoriteAnswer(u);
});

app.MapGet("/api/v4/subscription", (HttpRequest r) => CurrentUser(r) == null
    ? new { success = false, message = "Вы не авторизованы", errors = Array.Empty<string>(), data = new List<object>() }
    : new { success = true, message = "", errors = Array.Empty<string>(), data = new List<object>() });

// Each payment is created with a fresh confirmation token for the payment widget and is never paid.
app.MapPost("/api/v4/payment", () =>
    new { success = true, message = "", errors = Array.Empty<string>(), data = (object)null, confirmation_token = $"ct-{Guid.NewGuid()}" });

app.MapPost("/api/v4/feedback", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    if (string.IsNullOrWhiteSpace(f["comment"]) && string.IsNullOrWhiteSpace(f["value"])) return Fail("Сообщение пустое");
    feedback.Enqueue(new { time = Now(), value = f["value"].ToString(), email = f["email"].ToString(), comment = f["comment"].ToString() });
    app.Logger.LogInformation("Feedback #{Count} from {Email}: {Value} {Comment}", feedback.Count, f["email"], f["value"], f["comment"]);
    return new { success = true, message = "Спасибо! Сообщение отправлено.", errors = Array.Empty<string>(), data = (object)null };
});

// Archive window index-{start}-{duration}.m3u8: allowed inside the channel's day_archive, served by its stream.
app.MapGet("/archive/{address}/index-{start}-{duration}.m3u8", (string address, long start) =>
{
    var c = channels.FirstOrDefault(x => x.address == address);
    return c != null && start <= Now() && start >= Now() - c.day_archive * 86400L ? Results.Redirect(c.stream) : Results.NotFound();
});

// Any other path under a channel's archive (the variant playlists the app asks for there): the same path beside its stream.
app.MapGet("/archive/{address}/{**path}", (string address, string path) =>
{
    var c = channels.FirstOrDefault(x => x.address == address);
    return c != null ? Results.Redirect(new Uri(new Uri(c.stream), path).ToString()) : Results.NotFound();
});

app.Run();

record Region(int code, string name, int channel, List<int> tz);
record Ch(int our_id, string name_ru, string address, string image, int region_code, bool is_federal, int category, List<int> pack, int day_archive, int stimezone, string stream, List<Prog> programmes);
record Prog(string start, string title, string desc, int rating);
record User(int Id, string Email, string Password, string HardId) { public string Password { get; set; } = Password; }
