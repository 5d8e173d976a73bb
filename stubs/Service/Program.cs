// Stand-in for the online EvveTix service: not the real service, which can't be reached here. It answers
// every call that the plug-in makes (multipart form posts under /wrapi/v1, and the plug-in version file
// /Act_CRM/version.txt) from state loaded from a data file, and changes that state for real, printing one
// line for each change. A call without an accepted Bearer token gets 401.
// Usage: dotnet Service.dll <port> [data file]; the data file defaults to data.json beside it.
using System.Text.Json;

string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
State state = JsonSerializer.Deserialize<State>(File.ReadAllText(dataFile), JsonSerializerOptions.Web);

WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "5080"));
WebApplication app = builder.Build();

app.Use(async (context, next) =>
{
    string token = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path.StartsWithSegments("/wrapi/v1") &&
        !(token.StartsWith("Bearer ") && state.Tokens.Contains(token.Substring("Bearer ".Length))))
    {
        context.Response.StatusCode = 401;
        await context.Response.WriteAsJsonAsync(new { success = false, errorCode = 401, errorMessage = "Invalid or missing access token." });
        return;
    }
    await next();
});

app.MapGet("/Act_CRM/version.txt", () => state.PluginVersion.ToString());

RouteGroupBuilder api = app.MapGroup("/wrapi/v1");

api.MapPost("/companies/list", () => new { success = true, companies = state.Companies });

api.MapPost("/contacts/individual/list", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string email = form["email"];
    return new
    {
        success = true,
        contactIndividuals = state.ContactIndividuals.Where(i => i.CompanyId == Int(form, "company_id") &&
            (string.IsNullOrEmpty(email) || string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
    };
});

api.MapPost("/contacts/individual/update", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    Individual individual = state.ContactIndividuals.FirstOrDefault(i => i.Id == Int(form, "id"));
    if (individual == null)
        return Failure(404, "No such contact.");
    individual.Email = form["email"];
    individual.FirstName = form["first_name"];
    individual.LastName = form["last_name"];
    individual.Phone = form["phone"];
    Console.WriteLine($"updated contact {individual.Id}: {individual.FirstName} {individual.LastName} <{individual.Email}>");
    return Success();
});

api.MapPost("/contacts/individual/create", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (!state.Companies.Any(c => c.Id == Int(form, "company_id")))
        return Failure(404, "No such company.");
    var individual = new Individual
    {
        Id = state.ContactIndividuals.Select(i => i.Id).DefaultIfEmpty().Max() + 1, CompanyId = Int(form, "company_id"),
        Email = form["email"], FirstName = form["first_name"], LastName = form["last_name"], Phone = form["phone"]
    };
    state.ContactIndividuals.Add(individual);
    Console.WriteLine($"created contact {individual.Id} in company {individual.CompanyId}: {individual.FirstName} {individual.LastName} <{individual.Email}>");
    return Success();
});

api.MapPost("/signing/request", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (form["action"] != "send" || form.Files["file"] == null || string.IsNullOrEmpty(form["email"]))
        return Failure(400, "A document and an email are needed to send for signing.");
    if (form.Files["file"].Length == 0)
        return Failure(422, "The document is empty.");
    Console.WriteLine($"signing request: {await Keep(form, "signing", null)}");
    return Success();
});

api.MapPost("/portals/groups/list", () => new { success = true, portalGroups = state.PortalGroups });

api.MapPost("/portals/list", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    return new { success = true, portals = state.Portals.Where(p => p.GroupId == Int(form, "group_id")) };
});

api.MapPost("/portals/roles/list", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    PortalGroup group = state.PortalGroups.FirstOrDefault(g => g.Id == Int(form, "group_id"));
    return group == null ? Failure(404, "No such portal group.") : new { success = true, portalRoles = group.Roles };
});

api.MapPost("/portals/create", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (!state.PortalGroups.Any(g => g.Id == Int(form, "group_id")) || string.IsNullOrWhiteSpace(form["name"]))
        return Failure(400, "A portal needs a group and a name.");
    var portal = new Portal { Id = state.Portals.Select(p => p.Id).DefaultIfEmpty().Max() + 1, GroupId = Int(form, "group_id"), Name = form["name"] };
    state.Portals.Add(portal);
    Console.WriteLine($"created portal {portal.Id} \"{portal.Name}\" in group {portal.GroupId}");
    return new { success = true, portalId = portal.Id };
});

api.MapPost("/portals/sendfile", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    Portal portal = state.Portals.FirstOrDefault(p => p.Id == Int(form, "portal_id"));
    if (portal == null)
        return Failure(404, "No such portal.");
    if (form.Files["file"] == null || string.IsNullOrEmpty(form["email"]))
        return Failure(400, "A file and an email are needed to upload.");
    Console.WriteLine($"uploaded to portal {portal.Id}: {await Keep(form, "portal", portal.Id)}");
    return Success();
});

api.MapPost("/invite", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    Portal portal = state.Portals.FirstOrDefault(p => p.Id == Int(form, "portal_id"));
    if (portal == null || string.IsNullOrEmpty(form["email"]))
        return Failure(404, "No such portal, or no email.");
    portal.Invites.Add(new PortalUser { Email = form["email"], RoleId = Int(form, "role_id"), Message = form["message"] });
    Console.WriteLine($"invited {form["email"]} to portal {portal.Id} with role {Int(form, "role_id")?.ToString() ?? "none"}, message \"{form["message"]}\"");
    return Success();
});

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("service stand-in listening on " + string.Join(" ", app.Urls)));
app.Run();

// Keeps an uploaded file with its email and says what was kept.
async Task<string> Keep(IFormCollection form, string kind, int? portalId)
{
    IFormFile file = form.Files["file"];
    using var content = new MemoryStream();
    await file.CopyToAsync(content);
    state.Files.Add(new StoredFile(kind, portalId, form["email"], file.FileName, content.ToArray()));
    return $"{file.FileName} ({content.Length} bytes) for {form["email"]}";
}

static int? Int(IFormCollection form, string key) => int.TryParse(form[key], out int value) ? value : null;
static object Success() => new { success = true };
static object Failure(int code, string message) => new { success = false, errorCode = code, errorMessage = message };

class State
{
    public List<string> Tokens { get; set; } = new();
    public int PluginVersion { get; set; }
    public List<Company> Companies { get; set; } = new();
    public List<Individual> ContactIndividuals { get; set; } = new();
    public List<PortalGroup> PortalGroups { get; set; } = new();
    public List<Portal> Portals { get; set; } = new();
    public List<StoredFile> Files { get; } = new();
}

record Company(int Id, string Name);

record Role(int Id, string Name);

record StoredFile(string Kind, int? PortalId, string Email, string FileName, byte[] Content);

class Individual
{
    public int Id { get; set; }
    public int? CompanyId { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
}

class PortalGroup
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<Role> Roles { get; set; } = new();
}

class Portal
{
    public int Id { get; set; }
    public int? GroupId { get; set; }
    public string Name { get; set; }
    public List<PortalUser> Invites { get; set; } = new();
    public List<PortalUser> Members { get; set; } = new();
}

class PortalUser
{
    public string Email { get; set; }
    public int? RoleId { get; set; }
    public string Message { get; set; }
}
