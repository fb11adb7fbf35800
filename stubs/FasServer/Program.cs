// Stand-in for the club's FAS server: an ASP.NET Core program serving every /fas/... endpoint that src/cWSValnoria.cs calls.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FasServer;

public static class FasServer {
    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };

    // dotnet run --project stubs/FasServer --urls http://127.0.0.1:9443
    public static void Main(string[] args) {
        var url = "http://127.0.0.1:9443";
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
        Create(url).Run();
    }

    // The state of the server created last, where tests read what the app's calls left.
    public static State Last { get; private set; }

    // Each app gets a fresh state loaded from dataFile (default: data.json beside this assembly).
    public static WebApplication Create(string url, string dataFile = null) {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.WebHost.UseUrls(url);
        b.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200_000_000);
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = b.Build();
        var st = Last = new State(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(FasServer).Assembly.Location), "data.json"));

        // Every answer: HTTP 200 with a JSON object. The group token is checked everywhere (pGROUP_TOKEN or the group-token
        // header); pTOKEN is ignored; ws = the call must send a ws-token header that AskForGrant handed out.
        void Map(string path, bool ws, Func<Req, Reply> h) => app.MapMethods("/fas/" + path, new[] { "GET", "POST" }, async (HttpContext c) => {
            Reply r;
            try {
                var q = await Req.Read(c.Request);
                var g = q["pGROUP_TOKEN"];
                if (g == "") g = q.Header("group-token");
                r = !st.GroupOk(g) ? State.R("9001", "Invalid group token")
                    : ws && !st.UseToken(q.Header("ws-token")) ? State.R("9002", "Invalid or expired ws-token")
                    : h(q);
            }
            catch (Exception e) { r = State.R("9999", "Server error: " + e.Message); }
            if (path == "Activities/OfferGet") r.TryAdd("WAITING_QUEUE", false);   // read by the client before MESSAGE_CODE
            return Results.Json(r, Json);
        });

        Map("SystemSetup/AskForGrant", false, q => State.R("0", "Granted", ("WS-TOKEN", st.Grant())));
        Map("Customer2023/APPLogin", true, q => st.Login(q["pUSER_ID"], q["pPASSWORD"], q["pPHONE_MAC"]));
        Map("SystemSetup/APPSettings2022", false, q => st.Settings(q["pBUILD"], q.Base));
        Map("CAC/CAC_PHONE", false, q => st.Cac(q["pPHONE_MAC"], q["pQR_CODE_VALUE"], q["pLATTITUDE"], q["pLONGITUDE"]));
        Map("Activities2023/CheckIn", false, q => st.CheckIn(q["pPERSON_ID"], q["pQR_CODE"]));
        Map("SystemSetup/APPgrants", false, q => st.Grants(q["pPERSON_ID"], q["pWIFI_MAC"],   // consents, push token, OS
            new[] { "pCONSENT_NEWS", "pCONSENT_CLASS_INFO", "pCONSENT_COMMERCIAL_INFO", "pCONSENT_ALERT", "pRESERVATION_SLIDER", "pCUSTOMER_PUSH_TOKEN", "pOPERATING_SYSTEM" }
            .Select(k => (k, q[k]))));
        Map("Club/GetList", false, q => st.Clubs());
        Map("SystemSetup/ZipCodeGet", false, q => st.Zip(q["pZIP_CODE"]));
        Map("Activities/OfferGet", false, q => st.Offer(q["pCLUB_CODE"], q["pDATE"], q["pFILTER_CODE"]));
        Map("Activities2023/Reservation", false, q => st.Book(q["pPERSON_ID"], q["pCLUB_CODE"], q["pRESERVATION_DATE"], q.All("pACTIVITIES_LIST")));
        Map("Customer/ReservationsGet", false, q => st.Bookings(q["pPERSON_ID"], q["pCLUB_CODE"], q["pSTATUS"], q["pDATE_FROM"], q["pDATE_TO"]));
        Map("Activities2023/ReservationCancel", false, q => st.Cancel(q["pPERSON_ID"], q.All("pACTIVITIES_LIST")));
        Map("Customer/QSF", false, q => st.Qsf(q["pPERSON_ID"], q["pCLUB_CODE"], q["pMESSAGE"]));
        Map("Customer/BillsGet", false, q => st.Bills(q["pPERSON_ID"], q["pDATE_FROM"], q["pDATE_TO"]));
        Map("Customer/IntranetCredentialsSend", false, q => st.SendCredentials(q["pEMAIL_PHONE"], q["pID_PERSON_ID_OFFICIAL_ID_CARD"],
            q["pPERSON_ID_OFFICIAL_ID_CARD"], q["pDATE_OF_BIRTH"]));
        Map("Customer/CredentialsChange", false, q => st.ChangeCredentials(q["pPERSON_ID"], q["pTYPED_CURRENT_USER_ID"], q["pTYPED_CURRENT_PASSWORD"],
            q["pNEW_USER_ID"], q["pNEW_USER_ID_CONFIRM"], q["pNEW_PASSWORD"], q["pNEW_PASSWORD_CONFIRM"]));
        Map("Document/Upload", false, q => st.Upload(q["pPERSON_ID"], q["pDOCUMENT_TYPE"], q["pFILE_NAME"], q["pFILE_CONTENTS"]));
        Map("Document/getDocument", false, q => st.Document(q["pURL"]));
        Map("AskForQR/CAC_AskForQR", true, q => st.AccessQr(q["pPERSON_ID"]));
        Map("Document/personDocumentListGet", true, q => st.Documents(q["pPERSON_ID"], q.Base));
        Map("Customer/ContactData", true, q => st.Contact(q["pPERSON_ID"]));
        Map("Customer2023/DataUpdate", true, q => st.Update(q["pPERSON_ID"], k => q[k]));

        // The banner page whose address APPSettings2022 gives (BANNER_URL), and its images.
        app.MapGet("/fas/banner", (HttpRequest r) => Results.Content(st.BannerHtml(Req.BaseOf(r)), "text/html; charset=utf-8"));
        app.MapGet("/fas/banner/{n:int}.png", (int n) => Results.File(Img.Banner(n), "image/png"));
        return app;
    }
}

// The request's parameters: the query string plus a form-urlencoded body, parsed here so that names stay case-sensitive
// and repeated names (pACTIVITIES_LIST) keep every value.
sealed class Req {
    readonly Dictionary<string, List<string>> v = new(StringComparer.Ordinal);
    HttpRequest http;

    public static async Task<Req> Read(HttpRequest r) {
        var q = new Req { http = r };
        q.Parse(r.QueryString.HasValue ? r.QueryString.Value[1..] : "");
        if ((r.ContentType ?? "").Contains("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            q.Parse(await new StreamReader(r.Body, Encoding.UTF8).ReadToEndAsync());
        return q;
    }
    void Parse(string s) {
        foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
            int i = pair.IndexOf('=');
            string k = Dec(i < 0 ? pair : pair[..i]), val = i < 0 ? "" : Dec(pair[(i + 1)..]);
            if (!v.TryGetValue(k, out var l)) v[k] = l = new();
            l.Add(val);
        }
    }
    static string Dec(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    public string this[string k] => v.TryGetValue(k, out var l) && l.Count > 0 ? l[0] : "";
    public List<string> All(string k) => v.TryGetValue(k, out var l) ? l : new();
    public string Header(string k) => http.Headers[k].ToString();
    public string Base => BaseOf(http);
    public static string BaseOf(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}";
}
