// Stand-in for the club's FAS server: the data model, the in-memory state seeded from data.json, and the rules behind every answer.
global using Reply = System.Collections.Generic.Dictionary<string, object>;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace FasServer;

public class Club { public string CLUB_CODE, NAME, WEB_PAGE, E_MAIL, PHONE, GEOLOCALISATION, ADDRESS, CITY, ZIP_CODE, GEOLOCALISATION_APP, WARNING_MESSAGE; public bool WAITING_QUEUE; }
// A weekly session: it runs on each date whose ISO weekday (1 = Monday .. 7 = Sunday) is in DAYS; its YEAR is the date's year.
public class Session { public string CLUB_CODE, REF, NAME, START, DURATION, ROOM, GROUP; public int[] DAYS = []; public int CAPACITY; }
public class Door { public string CODE, CLUB_CODE, NAME; }
public class Bill { public string BILL_CODE, CONCEPT, AMOUNT_TOTAL, EXPIRATION_DATE, STATUS, STATUS_LIT; }
public class Doc { public string DOC_ID, TYPE, FILE_NAME, EXEC_TIME, CONTENTS; }
public class Booking { public string PERSON_ID, CLUB_CODE, REF, DATE, STATUS = "R", CREATED, CHECKED_IN; }
public class Member {
    public string PERSON_ID, USER_ID, PASSWORD, FULL_NAME, STATUS, LANG, CLUB_CODE, BIRTH_DATE, NIF, PASSPORT, CUSTOMER_ID,
        E_MAIL, MOBILE_PHONE, CONTACT_PHONE, DOMESTIC_PHONE, ADDRESS, ADDRESS_CODE, ZIP_CODE, IBAN;
    public List<Bill> BILLS = new();
    public List<Doc> DOCUMENTS = new();
    public Dictionary<string, string> CONSENTS = new();       // APPgrants
    public List<string> MESSAGES = new();                     // QSF
}
public class Data {
    public List<string> GROUP_TOKENS = new(), BANNER = new();
    public string MIN_BUILD = "";
    public Dictionary<string, bool> SETTINGS = new();
    public Dictionary<string, string> LINKS = new(), ZIP_CODES = new(), DOCUMENT_TYPES = new();
    public List<Club> CLUBS = new(); public List<Session> SESSIONS = new(); public List<Door> DOORS = new();
    public List<Member> MEMBERS = new(); public List<Booking> BOOKINGS = new();
}

public class State {
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Langs = { "CAT", "ESP", "ENG", "FRA", "POL", "SLV" };

    readonly object gate = new();
    public readonly Data D;
    readonly Dictionary<string, DateTime> tokens = new();          // granted ws-tokens -> expiry (single use)
    readonly Dictionary<string, string> macs = new();              // pPHONE_MAC -> person id, set at each login
    public readonly Dictionary<string, Dictionary<string, string>> DeviceConsents = new();   // APPgrants per pWIFI_MAC
    int nextDoc;

    public State(string file) {
        D = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), new JsonSerializerOptions { IncludeFields = true }) ?? new Data();
        nextDoc = D.MEMBERS.SelectMany(m => m.DOCUMENTS).Select(x => int.TryParse(x.DOC_ID, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
    }

    public static Reply R(string code, string msg, params (string k, object v)[] kv) {
        var r = new Reply { ["MESSAGE_CODE"] = code, ["MESSAGE"] = msg ?? "" };
        foreach (var (k, v) in kv) r[k] = v ?? "";
        return r;
    }
    Reply L(Func<Reply> f) { lock (gate) return f(); }
    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    static string Ymd(DateTime t) => t.ToString("yyyy-MM-dd", Inv);
    static bool Day(string s, out DateTime t) => DateTime.TryParseExact((s ?? "").Trim(),
        new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "MM/dd/yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out t);
    static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
    static bool Birthday(Member m) => Day(m.BIRTH_DATE, out var b) && b.Month == DateTime.Today.Month && b.Day == DateTime.Today.Day;
    static bool Runs(Session s, DateTime day) => s.DAYS?.Contains(((int)day.DayOfWeek + 6) % 7 + 1) == true;
    Member M(string pid) => string.IsNullOrWhiteSpace(pid) ? null : D.MEMBERS.FirstOrDefault(m => m.PERSON_ID == pid.Trim());
    Club C(string code) => D.CLUBS.FirstOrDefault(c => c.CLUB_CODE == code);
    Session S(string club, string rf) => D.SESSIONS.FirstOrDefault(s => s.CLUB_CODE == club && s.REF == rf);
    int Taken(Session s, string date) => D.BOOKINGS.Count(b => b.CLUB_CODE == s.CLUB_CODE && b.REF == s.REF && b.DATE == date && b.STATUS == "R");
    Booking Find(Member m, Session s, string date) => D.BOOKINGS.FirstOrDefault(b => b.PERSON_ID == m.PERSON_ID && b.CLUB_CODE == s.CLUB_CODE && b.REF == s.REF && b.DATE == date && b.STATUS == "R");
    static Reply NoMember(string pid) => R("9010", string.IsNullOrWhiteSpace(pid) ? "No member given: please log in" : $"Unknown member {pid}");
    Reply Mem(string pid, Func<Member, Reply> f) => L(() => M(pid) is { } m ? f(m) : NoMember(pid));   // the member named by pPERSON_ID
    static string Sum(string head, List<string> ok, List<string> bad) => ((ok.Count > 0 ? head + string.Join(", ", ok) + ". " : "") + string.Join(". ", bad)).Trim();
    static bool Range(string from, string to, out DateTime f, out DateTime t) {
        f = DateTime.MinValue; t = DateTime.MaxValue;
        return (string.IsNullOrEmpty(from) || Day(from, out f)) && (string.IsNullOrEmpty(to) || Day(to, out t));
    }
    // pACTIVITIES_LIST: every value, each "CLUB@YEAR@REF" (booking) or "CLUB@YEAR@REF@DATE" (cancel); a value that still holds '|' or '#' is split too.
    static List<string[]> Items(List<string> values) => values.SelectMany(v => v.Split('|')).Where(v => v.Trim() != "").Select(v => v.Trim().Split('@', '#')).ToList();

    // ws-tokens: AskForGrant hands out a random one, the next header-authenticated call must send it (single use, 10 minutes).
    public bool GroupOk(string g) => D.GROUP_TOKENS.Contains(g ?? "");
    public string Grant() {
        var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        lock (gate) {
            foreach (var k in tokens.Where(x => x.Value < DateTime.UtcNow).Select(x => x.Key).ToList()) tokens.Remove(k);
            tokens[t] = DateTime.UtcNow.AddMinutes(10);
        }
        return t;
    }
    public bool UseToken(string t) {
        lock (gate) return !string.IsNullOrEmpty(t) && tokens.TryGetValue(t, out var exp) && tokens.Remove(t) && exp > DateTime.UtcNow;
    }

    public Reply Login(string user, string pass, string mac) => L(() => {
        var m = D.MEMBERS.FirstOrDefault(x => Same(x.USER_ID, user));
        if (m == null || string.IsNullOrEmpty(user) || m.PASSWORD != pass) return R("3599", "Wrong user or password");
        if (!string.IsNullOrWhiteSpace(mac)) macs[mac.Trim()] = m.PERSON_ID;
        return R("3598", "Welcome, " + m.FULL_NAME, ("USER_PERSON_ID", m.PERSON_ID), ("USER_CLUB_CODE", m.CLUB_CODE),
            ("USER_FULL_NAUME", m.FULL_NAME), ("USER_FULL_NAME", m.FULL_NAME), ("USER_LANG_CODE", m.LANG),
            ("USER_CLUB_NAME", C(m.CLUB_CODE)?.NAME), ("USER_STATUS", m.STATUS));
    });

    // pBUILD is the app's build stamp ("yyyy-MM-dd HH:mm:ss"): older than MIN_BUILD (or unreadable) must update (5639).
    public Reply Settings(string build, string baseUrl) => L(() => {
        if (!Day(build, out var b) || Day(D.MIN_BUILD, out var min) && b < min)
            return R("5639", "This version of the app is no longer supported: please update it");
        var r = R("0", "", ("BANNER_URL", baseUrl + "/fas/banner"));   // + the policy links and the menu flags of data.json
        foreach (var (k, v) in D.LINKS) r[k] = v;
        foreach (var (k, v) in D.SETTINGS) r[k] = v;
        return r;
    });

    public string BannerHtml(string baseUrl) {
        var sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Club news</title></head><body>\n");
        sb.Append($"<img id=\"nobanner\" srcset=\"{baseUrl}/fas/banner/0.png 1x\" src=\"{baseUrl}/fas/banner/0.png\" alt=\"logo\">\n<h1>Club news</h1>\n");
        for (int i = 0; i < D.BANNER.Count; i++) {
            string src = $"{baseUrl}/fas/banner/{i + 1}.png", alt = WebUtility.HtmlEncode(D.BANNER[i]);
            sb.Append($"<figure><img srcset=\"{src} 1024w, {src} 512w\" src=\"{src}\" alt=\"{alt}\"><figcaption>{alt}</figcaption></figure>\n");
        }
        return sb.Append("</body></html>\n").ToString();
    }

    // Door access: the person is the one whose login last sent this pPHONE_MAC; the code must be a door CODE of data.json
    // (an NFC text record's status byte and language prefix are stripped first).
    // The phone's position (pLATTITUDE/pLONGITUDE, "0" when it sends none) is named in the answer.
    public Reply Cac(string mac, string code, string lat, string lon) => L(() => {
        var m = M(macs.GetValueOrDefault((mac ?? "").Trim()));
        if (m == null) return R("9050", "This phone is not registered: log in to the app first");
        code ??= "";
        if (code.Length > 0 && code[0] < ' ') code = code.Length > 1 + (code[0] & 0x3F) ? code[(1 + (code[0] & 0x3F))..] : "";
        var door = D.DOORS.FirstOrDefault(x => x.CODE == code.Trim());
        if (door == null) return R("9040", "Invalid access code");
        var at = (lat ?? "").Trim() is "" or "0" && (lon ?? "").Trim() is "" or "0" ? "" : $" (at {lat.Trim()} {lon.Trim()})";
        bool bd = Birthday(m);
        return R("0", $"Access granted: {door.NAME}, {C(door.CLUB_CODE)?.NAME}{at}" + (bd ? ". Happy birthday!" : ""), ("BIRTHDAY", bd));
    });

    // Session QR code: "CLUB@YEAR@REF" (today's occurrence) or "CLUB@YEAR@REF@yyyy-MM-dd"; accepted only from a member booked on it.
    public Reply CheckIn(string pid, string qr) => Mem(pid, m => {
        var k = (qr ?? "").Trim().Split('@', '#');
        var day = DateTime.Today;
        var s = k.Length == 3 || k.Length == 4 && Day(k[3], out day) ? S(k[0], k[2]) : null;
        if (s == null || k[1] != day.Year.ToString(Inv) || !Runs(s, day)) return R("9040", "Invalid activity code");
        var b = Find(m, s, Ymd(day));
        if (b == null) return R("9041", $"You have no booking for {s.NAME} {s.START} on {Ymd(day)}");
        if (b.CHECKED_IN != null) return R("9042", $"Check-in for {s.NAME} {s.START} already done");
        b.CHECKED_IN = Now();
        bool bd = Birthday(m);
        return R("0", $"Check-in done: {s.NAME} {s.START}" + (bd ? ". Happy birthday!" : ""), ("BIRTHDAY", bd));
    });

    public Reply Grants(string pid, string device, IEnumerable<(string, string)> values) => L(() => {
        var m = M(pid);
        if (m == null && !string.IsNullOrWhiteSpace(pid)) return NoMember(pid);
        if (!DeviceConsents.TryGetValue(device ?? "", out var dc)) DeviceConsents[device ?? ""] = dc = new();
        foreach (var (k, v) in values) { dc[k] = v; if (m != null) m.CONSENTS[k] = v; }
        return R("0", "Your preferences have been saved");
    });

    public Reply Clubs() => L(() => R("0", "", ("CLUB_LIST", D.CLUBS.ToList())));   // field names are the client's keys

    public Reply Zip(string zip) => L(() => D.ZIP_CODES.TryGetValue((zip ?? "").Trim(), out var city)
        ? R("0", "", ("CITY_NAME", city)) : R("9060", $"Unknown zip code {zip}"));

    public Reply Offer(string club, string date, string filter) => L(() => {
        var c = C(club);
        if (c == null) return R("9011", string.IsNullOrEmpty(club) ? "Choose a club" : $"Unknown club {club}");
        if (!Day(date, out var day)) return R("9012", $"Invalid date {date}");
        var list = D.SESSIONS.Where(s => s.CLUB_CODE == club && Runs(s, day) && (string.IsNullOrEmpty(filter) || s.GROUP == filter))
            .OrderBy(s => s.START, StringComparer.Ordinal).Select(s => new Reply {
                ["ACTIVITY_NAME"] = s.NAME, ["FREE_PLACES"] = Math.Max(0, s.CAPACITY - Taken(s, Ymd(day))), ["FACILITY_CODE"] = s.ROOM,
                ["ACTIVITY_START_TIME"] = s.START, ["ACTIVITY_DURATION"] = s.DURATION, ["ACTIVITY_REFERENCE"] = s.REF,
                ["YEAR"] = day.Year.ToString(Inv), ["FACILITY_GROUP"] = s.GROUP ?? ""
            }).ToList();
        return R("0", "", ("DAY_OF_WEEK", day.DayOfWeek.ToString()), ("WARNING_MESSAGE", c.WARNING_MESSAGE), ("WAITING_QUEUE", c.WAITING_QUEUE), ("activities", list));
    });

    // Books each listed session that is offered that day, has a free place and is not booked yet; one code and message for the batch.
    public Reply Book(string pid, string club, string date, List<string> values) => Mem(pid, m => {
        if (C(club) == null) return R("9011", $"Unknown club {club}");
        if (!Day(date, out var day)) return R("9012", $"Invalid date {date}");
        var items = Items(values);
        if (items.Count == 0) return R("9020", "No activity selected");
        string ds = Ymd(day), code = null;
        var ok = new List<string>(); var bad = new List<string>();
        foreach (var k in items) {
            var s = k.Length == 3 && k[1] == day.Year.ToString(Inv) ? S(k[0], k[2]) : null;
            string e = null;
            if (s == null || !Runs(s, day)) (code, e) = (code ?? "9020", $"{string.Join(" ", k)}: not offered on {ds}");
            else if (Find(m, s, ds) != null) (code, e) = (code ?? "9022", $"{s.NAME} {s.START}: already booked");
            else if (Taken(s, ds) >= s.CAPACITY) (code, e) = (code ?? "9021", $"{s.NAME} {s.START}: no free places");
            else {
                D.BOOKINGS.Add(new Booking { PERSON_ID = m.PERSON_ID, CLUB_CODE = s.CLUB_CODE, REF = s.REF, DATE = ds, CREATED = Now() });
                ok.Add($"{s.NAME} {s.START}");
            }
            if (e != null) bad.Add(e);
        }
        return R(code ?? "0", Sum($"Booked for {ds}: ", ok, bad));
    });

    public Reply Bookings(string pid, string club, string status, string from, string to) => Mem(pid, m => {
        if (!Range(from, to, out var f, out var t)) return R("9012", "Invalid date range");
        var list = D.BOOKINGS.Where(b => b.PERSON_ID == m.PERSON_ID && (string.IsNullOrEmpty(club) || b.CLUB_CODE == club)
                && (string.IsNullOrEmpty(status) || b.STATUS == status) && Day(b.DATE, out var x) && x >= f && x <= t)
            .Select(b => (b, s: S(b.CLUB_CODE, b.REF))).Where(p => p.s != null)
            .OrderBy(p => p.b.DATE, StringComparer.Ordinal).ThenBy(p => p.s.START, StringComparer.Ordinal).Select(p => new Reply {
                ["ACTIVITY_NAME"] = p.s.NAME, ["RESERVATION_DATE"] = p.b.CREATED, ["YEAR"] = p.b.DATE[..4], ["ACTIVITY_REFERENCE"] = p.b.REF,
                ["RESERVATION_STATUS"] = p.b.STATUS, ["CLUB_NAME"] = C(p.b.CLUB_CODE)?.NAME ?? "", ["CLUB_CODE"] = p.b.CLUB_CODE,
                ["TIME_FROM"] = p.s.START, ["RESERVED_ACTIVITY_DATE"] = p.b.DATE, ["RESERVATION_STATUS_DATE"] = p.b.CHECKED_IN ?? p.b.CREATED
            }).ToList();
        return list.Count == 0 ? R("9033", "You have no bookings") : R("0", "", ("activities", list));
    });

    // Cancels "CLUB@YEAR@REF@DATE" bookings of the member; the place goes back to the session.
    public Reply Cancel(string pid, List<string> values) => Mem(pid, m => {
        var items = Items(values);
        if (items.Count == 0) return R("9030", "No booking selected");
        var ok = new List<string>(); var bad = new List<string>();
        foreach (var k in items) {
            var day = DateTime.MinValue;
            var s = k.Length == 4 && Day(k[3], out day) && k[1] == day.Year.ToString(Inv) ? S(k[0], k[2]) : null;
            var b = s == null ? null : Find(m, s, Ymd(day));
            if (b == null) { bad.Add(string.Join(" ", k) + ": no such booking"); continue; }
            D.BOOKINGS.Remove(b);
            ok.Add($"{s.NAME} {s.START} {b.DATE}");
        }
        return R(bad.Count > 0 ? "9030" : "0", Sum("Cancelled: ", ok, bad));
    });

    public Reply Qsf(string pid, string club, string text) => Mem(pid, m => {
        if (string.IsNullOrWhiteSpace(text)) return R("9091", "The message is empty");
        m.MESSAGES.Add($"{Now()} [{club}] {text.Trim()}");
        return R("0", "Thank you: your message has been sent to the club");
    });

    public Reply Bills(string pid, string from, string to) => Mem(pid, m => {
        if (!Range(from, to, out var f, out var t)) return R("9012", "Invalid date range");
        var list = m.BILLS.Where(b => Day(b.EXPIRATION_DATE, out var e) && e >= f && e <= t).OrderBy(b => b.EXPIRATION_DATE, StringComparer.Ordinal).ToList();
        return list.Count == 0 ? R("9033", "No bills in this period") : R("0", "", ("CUSTOMER_INVOICE_LIST", list));
    });

    // "Forgotten credentials": e-mail + document (I customer id, O NIF, P passport) + date of birth; the current pair goes to the outbox.
    public Reply SendCredentials(string email, string docType, string doc, string birth) => L(() => {
        var m = D.MEMBERS.FirstOrDefault(x => Same(x.E_MAIL, email) && !string.IsNullOrWhiteSpace(doc)
            && Same(docType?.Trim() switch { "I" => x.CUSTOMER_ID, "P" => x.PASSPORT, _ => x.NIF }, doc)
            && Day(birth, out var b) && Day(x.BIRTH_DATE, out var xb) && b == xb);
        if (m == null) return R("9090", "No member matches these data");
        return R("0", $"Your user and password have been sent to {m.E_MAIL}");
    });

    // An empty new value leaves that part unchanged; the next login needs the new pair.
    public Reply ChangeCredentials(string pid, string curUser, string curPass, string newUser, string newUserC, string newPass, string newPassC) => Mem(pid, m => {
        if (!Same(m.USER_ID, curUser) || m.PASSWORD != curPass) return R("9080", "The current user or password is wrong");
        newUser = newUser.Trim();
        if (newUser != newUserC.Trim() || newPass != newPassC) return R("9083", "The new values and their confirmations differ");
        if (newUser == "" && newPass == "") return R("9082", "Nothing to change");
        if (newUser != "" && D.MEMBERS.Any(x => x != m && Same(x.USER_ID, newUser))) return R("9081", $"The user {newUser} is already taken");
        if (newUser != "") m.USER_ID = newUser;
        if (newPass != "") m.PASSWORD = newPass;
        return R("0", "Your credentials have been changed");
    });

    public Reply Upload(string pid, string type, string name, string contents) => Mem(pid, m => {
        name = Regex.Replace(Path.GetFileName((name ?? "").Replace('\\', '/')).Trim(), @"[^\w.-]", "_");
        contents = (contents ?? "").Trim();
        var buf = new byte[contents.Length];
        if (name == "") return R("9071", "The file has no name");
        if (!Convert.TryFromBase64String(contents, buf, out var n) || n == 0) return R("9071", "The file is empty or not valid");
        var t = string.IsNullOrWhiteSpace(type) ? "71" : type.Trim();
        m.DOCUMENTS.Add(new Doc { DOC_ID = (nextDoc++).ToString(Inv), TYPE = t, FILE_NAME = name, EXEC_TIME = Now(), CONTENTS = contents });
        return R("0", $"Document {name} uploaded");
    });

    // Document URL: {server}/fas/Document/files/{PERSON_ID}/{DOC_ID}/{FILE_NAME}; getDocument resolves it back.
    public Reply Documents(string pid, string baseUrl) => Mem(pid, m => R("0", "", ("DOCUMENT_LIST", m.DOCUMENTS.Select(x => new Reply {
        ["DOCUMENT_TYPE_CODE"] = x.TYPE, ["DOCUMENT_TYPE_LIT"] = D.DOCUMENT_TYPES.GetValueOrDefault(x.TYPE ?? "", "Document"),
        ["EXEC_TIME"] = x.EXEC_TIME ?? "", ["URL"] = $"{baseUrl}/fas/Document/files/{m.PERSON_ID}/{x.DOC_ID}/{Uri.EscapeDataString(x.FILE_NAME)}"
    }).ToList())));

    public Reply Document(string url) => L(() => {
        var seg = (url ?? "").Split('?')[0].Split('/');
        int i = Array.LastIndexOf(seg, "files");
        var doc = i >= 0 && i + 2 < seg.Length ? M(seg[i + 1])?.DOCUMENTS.FirstOrDefault(x => x.DOC_ID == seg[i + 2]) : null;
        return doc == null ? R("9070", "Document not found") : R("0", "", ("DOCUMENT_CONTENTS", doc.CONTENTS));
    });

    // Dynamic access code "PRO#DQR#<person id>#<8 random characters>", new at each call, sent as a PNG QR image (base64).
    public Reply AccessQr(string pid) => Mem(pid, m => {
        var code = $"PRO#DQR#{m.PERSON_ID}#" + new string(RandomNumberGenerator.GetItems<char>("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8));
        return R("0", $"{m.FULL_NAME} - {Now()}", ("QR_CODE", Img.QrPng(code)));
    });

    public Reply Contact(string pid) => Mem(pid, m => R("0", "", ("FULL_NAME", m.FULL_NAME), ("ADDRESS_CODE", m.ADDRESS_CODE), ("ZIP_CODE", m.ZIP_CODE),
        ("CONTACT_PHONE", m.CONTACT_PHONE), ("E_MAIL", m.E_MAIL), ("MOBILE_PHONE", m.MOBILE_PHONE), ("ADDRESS", m.ADDRESS),
        ("CITY_NAME", D.ZIP_CODES.GetValueOrDefault(m.ZIP_CODE ?? "", "")), ("CUSTOMER_LANG_CODE", m.LANG ?? "CAT"), ("DOMESTIC_PHONE", m.DOMESTIC_PHONE)));

    // The city is not sent: it follows from the zip code. An empty pIBAN or pCUSTOMER_LANG_CODE leaves the stored value.
    public Reply Update(string pid, Func<string, string> p) => Mem(pid, m => {
        string name = p("pFULL_NAME").Trim(), zip = p("pZIP_CODE").Trim(), lang = p("pCUSTOMER_LANG_CODE").Trim().ToUpperInvariant(), mail = p("pE_MAIL").Trim();
        if (name == "") return R("9061", "The name cannot be empty");
        if (zip != "" && !D.ZIP_CODES.ContainsKey(zip)) return R("9060", $"Unknown zip code {zip}");
        if (lang != "" && !Langs.Contains(lang)) return R("9063", $"Unknown language {lang}");
        if (mail != "" && !mail.Contains('@')) return R("9064", $"Invalid e-mail {mail}");
        (m.FULL_NAME, m.ZIP_CODE, m.E_MAIL) = (name, zip, mail);
        (m.MOBILE_PHONE, m.CONTACT_PHONE, m.DOMESTIC_PHONE) = (p("pMOBILE_PHONE").Trim(), p("pCONTACT_PHONE").Trim(), p("pDOMESTIC_PHONE").Trim());
        (m.ADDRESS, m.ADDRESS_CODE) = (p("pADDRESS").Trim(), p("pADDRESS_CODE").Trim());
        if (lang != "") m.LANG = lang;
        if (p("pIBAN").Trim() != "") m.IBAN = p("pIBAN").Trim();
        return R("0", "Your data has been saved");
    });
}

// PNG images (8-bit grayscale) for the banner and for CAC_AskForQR, whose QR code ZXing.Net draws.
static class Img {
    public static byte[] Banner(int n) => Png(320, 120, (x, y) => (byte)(((x + y) / 20 + n) % 2 == 0 ? 60 + 40 * (n % 4) : 230));

    public static string QrPng(string text) {
        var q = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 4 } }.Write(text);
        return Convert.ToBase64String(Png(q.Width, q.Height, (x, y) => q.Pixels[(y * q.Width + x) * 4]));
    }

    static byte[] Png(int w, int h, Func<int, int, byte> px) {
        var raw = new byte[(w + 1) * h];
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) raw[y * (w + 1) + 1 + x] = px(x, y);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var o = new MemoryStream();
        o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13]; BE(ihdr, 0, w); BE(ihdr, 4, h); ihdr[8] = 8;
        Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", []);
        return o.ToArray();
    }
    static void BE(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
    static void Chunk(Stream o, string type, byte[] data) {
        var b = new byte[data.Length + 12];
        BE(b, 0, data.Length); Encoding.ASCII.GetBytes(type).CopyTo(b, 4); data.CopyTo(b, 8);
        uint c = 0xFFFFFFFF;
        for (int i = 4; i < b.Length - 4; i++) { c ^= b[i]; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (uint)-(int)(c & 1)); }
        BE(b, b.Length - 4, (int)~c);
        o.Write(b);
    }
}
