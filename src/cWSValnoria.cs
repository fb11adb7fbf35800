/*
 * Wraps the app's calls to a remote HTTP JSON service: sign-in, feature settings, access codes,
 * activities and bookings, bills, credentials, documents and contact data. Each public method
 * builds a RestSharp request for one endpoint URL below, fills it from its arguments and from
 * Config, runs it synchronously, reads MESSAGE_CODE and MESSAGE from the JSON reply and returns
 * true only on the code it treats as success. The outcome text and a numeric kind are also left in
 * two shared static fields for the caller to read right afterwards. Some calls first fetch a token
 * through AskForGrant and send it as a header.
 */
using Bellario.Clases;
using Bellario.Elementos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.IO;
using Xamarin.Forms;

namespace Bellario
{
    /// <summary>
    /// Holds no instance state: the endpoint URLs are fixed when the type is first used, and the
    /// only mutable state of its own is the pair of result fields that each public call overwrites.
    /// </summary>
    public static class cWSValnoria
    {
        /// <summary>
        /// Static field initializers run in textual order, so these three parts must stay above
        /// urlserver; placed below it, they would still be null when the default base is built and
        /// the concatenation would give an empty string.
        /// </summary>
        private static string http = "https://";
        private static string hosts = "ws.fas-server.example";
        private static string port = ":9443";

        /// <summary>
        /// Read once when the class is initialized: FAS_SERVER_URL, if set, replaces the whole
        /// scheme, host and port, and a trailing slash in it would double up with the leading slash
        /// of every path below. Unset, the base is built from the three parts above.
        /// </summary>
        private static string urlserver = Environment.GetEnvironmentVariable("FAS_SERVER_URL") ?? http + hosts + port;
        /// <summary>
        /// Each endpoint is the base URL plus a fixed path, computed once; changing FAS_SERVER_URL
        /// after the class has been initialized has no effect on these strings.
        /// </summary>
        private static string wsLogin = urlserver + "/fas/Customer2023/APPLogin";
        private static string wsAppSettings = urlserver + "/fas/SystemSetup/APPSettings2022";
        private static string wsCAC = urlserver + "/fas/CAC/CAC_PHONE";
        private static string wsAppGrant = urlserver + "/fas/SystemSetup/APPgrants";
        private static string wsActiveClubs = urlserver + "/fas/Club/GetList";
        private static string wsPersonInformationGet = urlserver + "/fas/Customer/ContactData";
        private static string wsGetZipCode = urlserver + "/fas/SystemSetup/ZipCodeGet";
        private static string wsPersonInformationUpdate = urlserver + "/fas/Customer2023/DataUpdate";
        private static string wsListReservas = urlserver + "/fas/Activities/OfferGet";
        private static string wsReservar = urlserver + "/fas/Activities2023/Reservation";
        private static string wsReserves = urlserver + "/fas/Customer/ReservationsGet";
        private static string wsAnular = urlserver + "/fas/Activities2023/ReservationCancel";
        private static string wsCreateQSF = urlserver + "/fas/Customer/QSF";
        private static string wsCustomerBillGet = urlserver + "/fas/Customer/BillsGet";
        private static string wsCustomerCredentials = urlserver + "/fas/Customer/IntranetCredentialsSend";
        private static string wsCustomerCredentialsChange = urlserver + "/fas/Customer/CredentialsChange";
        private static string wsDocumentUpload = urlserver + "/fas/Document/Upload";

        /// <summary>
        /// These court and facility endpoints follow the same base-plus-path rule as the ones
        /// above.
        /// </summary>
        private static string wsGetFacilities = urlserver + "/fas/Facilities/ListGet";
        private static string wsReservesPistes = urlserver + "/fas/Court/ReservationsGet";
        private static string wsReservesMake = urlserver + "/fas/Court/ReservationMake";
        private static string wsCustomReservationsGet = urlserver + "/fas/Court/CustomerReservationsGet";
        private static string wsAnularEspais = urlserver + "/fas/Court/ReservationAnnul";
        private static string wsCHECKIN = urlserver + "/fas/Activities2023/CheckIn";
        private static string wsListDocuments = urlserver + "/fas/Document/personDocumentListGet";
        private static string wsGetDocument = urlserver + "/fas/Document/getDocument";
        /// <summary>
        /// Token endpoint used by AskForGrant; the token it returns is what RegisterAPP, AskForQR,
        /// ListDocuments and the person-information calls send in their ws-token header.
        /// </summary>
        private static string wsAskForGrant = urlserver + "/fas/SystemSetup/AskForGrant";
        private static string wsAskForQR = urlserver + "/fas/AskForQR/CAC_AskForQR";

        /// <summary>
        /// Kind of the last outcome: 0 for most successes, 1 for any failure or exception, 2 for a
        /// successful CAC or CHECKIN whose reply has BIRTHDAY true and for code 5639 in
        /// AppSettings, and 99 where set explicitly, such as club list, zip code and person info
        /// success or a suppressed 9033 code.
        /// </summary>
        public static int wsReturnedMessageType = 0;
        /// <summary>
        /// Text that goes with wsReturnedMessageType: the server MESSAGE, the code and message as
        /// "(code) message", a fixed fallback text, or an exception's Message. Because it is shared
        /// and static, a later call, including an AskForGrant call nested inside another method,
        /// overwrites it.
        /// </summary>
        public static string wsReturnedMessage = "";

        #region LOGIN_ON_APP
        /// <summary>
        /// Send registration Credentials
        /// </summary>
        /// <param name="activation"></param>
        /// <param name="phonenumber"></param>
        /// <returns></returns>
        public static bool RegisterAPP(string activation, string phonenumber, string wifiid, bool bSaveLogin)
        {
            // Signs the device in: fetches a token with AskForGrant, posts the phone number and
            // activation code to the login endpoint with that token in the ws-token header, and on
            // the success code copies the user's identity, club and language from the reply into
            // Config. The return is true only on that success; every other path leaves the reason
            // in the shared fields.
            bool blnOk = false;
            // The shared fields are reset first so nothing from a previous call survives into this
            // call's result.
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {

                // Any exception, from the token call, the request, a non-object reply or a failed
                // cast, ends as type 1 with the exception's text and a false return.
                try
                {
                    //////AskForGrant
                    string newToken = "";
                    // The token must come first because the login request carries it; if
                    // AskForGrant fails no login request is sent and the message becomes "Token
                    // Error", replacing whatever AskForGrant had stored.
                    if (AskForGrant(ref newToken))
                    {
                        var client = new RestClient(wsLogin);
                        client.Timeout = -1;
                        var request = new RestRequest(Method.POST);
                        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                        request.AddHeader("ws-token", newToken);
                        // The group token comes from Config and accompanies every request in this
                        // class, either as this header or as the pGROUP_TOKEN parameter.
                        request.AddHeader("group-token",Config.pgroupcodetoken);

                        request.AddParameter("pUSER_ID", phonenumber);
                        request.AddParameter("pPASSWORD", activation);
                        // ToUpper throws if Config.UserLangCode is null, and the catch turns that
                        // into a failed registration with the exception text. Example: "es" is
                        // sent as "ES".
                        request.AddParameter("pLANG_CODE", Config.UserLangCode.ToUpper());
                        request.AddParameter("pPHONE_MAC", Utils.GetMACWiffi());

                        // Execute is synchronous, so calling this from the UI thread holds that
                        // thread until the reply or a transport error arrives.
                        IRestResponse response = client.Execute(request);
                        var str_content = response.Content.ToString();

                        // The cast assumes the reply is a JSON object; an array or another kind of
                        // value raises an exception that the catch reports as type 1.
                        JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                        // A missing key makes GetValue return null and the string cast keeps it
                        // null, which is why the failure branch below checks messagecode for null
                        // before quoting it.
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");
                        string person_id = (string)jsonT.GetValue("USER_PERSON_ID");
                        string user_clubcode = (string)jsonT.GetValue("USER_CLUB_CODE");
                        // The key USER_FULL_NAUME is looked up exactly as written; the lookup is
                        // case-sensitive, so it must match the reply's spelling or the user name
                        // becomes null.
                        string user_name = (string)jsonT.GetValue("USER_FULL_NAUME");
                        string user_lang_code = (string)jsonT.GetValue("USER_LANG_CODE");
                        string user_club_name = (string)jsonT.GetValue("USER_CLUB_NAME");
                        string user_tipus_user = (string)jsonT.GetValue("USER_STATUS");

                        // Login success is code 3598, not the "0" the other calls in this class
                        // test; any other code, "0" included, is handled as a failure.
                        if (messagecode == "3598")
                        {
                            // On success the phone number and activation code become the app's
                            // stored login pair and APPRegistered is set to "S"; the writes below
                            // replace any earlier user's data in Config.
                            Config.USERAPP = phonenumber;
                            Config.APPRegistered = "S";
                            Config.USERAPPKEY = activation;

                            Config.UserName = user_name;
                            Config.UserId = person_id;
                            Config.UserLogged = true;
                            // The language is replaced with the one the server returns, so every
                            // later call in this class sends that language in pLANG_CODE.
                            Config.UserLangCode = user_lang_code;
                            Config.UserActiveClub = user_club_name;
                            Config.UserActiveClubId = user_clubcode;
                            Config.TipusUsuari = user_tipus_user;

                            wsReturnedMessageType = 0;
                            wsReturnedMessage = message;
                            blnOk = true;
                            // SaveLogin takes the caller's flag only after a successful login; a
                            // failed attempt leaves the earlier value.
                            Config.SaveLogin = bSaveLogin;

                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                // Example: code "E1" with message "Bad code" gives "(E1) Bad code"
                                // and type 1.
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                // Without a MESSAGE_CODE there is no code to show, so a fixed text
                                // is used instead.
                                wsReturnedMessage = "Registration error";
                            }
                        }
                    }
                    else
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "Token Error";
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// Sets 21 feature switches in the application resource dictionary to false while forcing
        /// MENU_HOME to true, so only the home entry stays on. Its key list matches ShowMenus key
        /// for key, so every switch the settings can turn on can also be turned off here; a key
        /// added to one list belongs in the other.
        /// </summary>
        private static void HideMenus()
        {
            Application.Current.Resources["MENU_HOME"] = true;
            Application.Current.Resources["ACCESS_QR"] = false;
            Application.Current.Resources["ACCESS_NFC"] = false;
            Application.Current.Resources["DYNAMIC_QR"] = false;
            Application.Current.Resources["ACTIVITY_RESERVATION"] = false;
            Application.Current.Resources["ACTIVITY_CHECKIN"] = false;
            Application.Current.Resources["ACTIVITY_ANNUL"] = false;
            Application.Current.Resources["COURT_BOOKING"] = false;
            Application.Current.Resources["COURT_ANNUL"] = false;
            Application.Current.Resources["MY_CLUB"] = false;
            Application.Current.Resources["BRAND_CLUBS"] = false;
            Application.Current.Resources["LOG_TO"] = false;
            Application.Current.Resources["ZENTEVIK"] = false;
            Application.Current.Resources["DATA_UPDATE"] = false;
            Application.Current.Resources["CUSTOMER_CARD"] = false;
            Application.Current.Resources["CUSTOMER_BILLS"] = false;
            Application.Current.Resources["CUSTOMER_DOCUMENTS"] = false;
            Application.Current.Resources["LOGIN_CREDENTIALS"] = false;
            Application.Current.Resources["CONTACT_US"] = false;
            Application.Current.Resources["SETTINGS"] = false;
            Application.Current.Resources["LEGAL_MENTIONS"] = false;
            Application.Current.Resources["COVID"] = false;
        }


        /// <summary>
        /// Copies each feature flag of the settings object into the resource dictionary under the
        /// same key, with MENU_HOME always true. It runs only after a successful AppSettings reply,
        /// so a key left out of this list keeps the false value HideMenus gave it.
        /// </summary>
        private static void ShowMenus(AppSettings settings)
        {
            Application.Current.Resources["MENU_HOME"] = true;
            Application.Current.Resources["ACCESS_QR"] = settings.ACCESS_QR;
            Application.Current.Resources["ACCESS_NFC"] = settings.ACCESS_NFC;
            Application.Current.Resources["DYNAMIC_QR"] = settings.DYNAMIC_QR;
            Application.Current.Resources["ACTIVITY_RESERVATION"] = settings.ACTIVITY_RESERVATION;
            Application.Current.Resources["ACTIVITY_CHECKIN"] = settings.ACTIVITY_CHECKIN;
            Application.Current.Resources["ACTIVITY_ANNUL"] = settings.ACTIVITY_ANNUL;
            Application.Current.Resources["COURT_BOOKING"] = settings.COURT_BOOKING;
            Application.Current.Resources["COURT_ANNUL"] = settings.COURT_ANNUL;
            Application.Current.Resources["MY_CLUB"] = settings.MY_CLUB;
            Application.Current.Resources["BRAND_CLUBS"] = settings.BRAND_CLUBS;
            Application.Current.Resources["LOG_TO"] = settings.LOG_TO;
            Application.Current.Resources["ZENTEVIK"] = settings.ZENTEVIK;
            Application.Current.Resources["DATA_UPDATE"] = settings.DATA_UPDATE;
            Application.Current.Resources["CUSTOMER_CARD"] = settings.CUSTOMER_CARD;
            Application.Current.Resources["CUSTOMER_BILLS"] = settings.CUSTOMER_BILLS;
            Application.Current.Resources["CUSTOMER_DOCUMENTS"] = settings.CUSTOMER_DOCUMENTS;
            Application.Current.Resources["LOGIN_CREDENTIALS"] = settings.LOGIN_CREDENTIALS;
            Application.Current.Resources["CONTACT_US"] = settings.CONTACT_US;
            Application.Current.Resources["SETTINGS"] = settings.SETTINGS;
            Application.Current.Resources["LEGAL_MENTIONS"] = settings.LEGAL_MENTIONS;
            Application.Current.Resources["COVID"] = settings.COVID;
        }


        public static bool AppSettings()
        {
            // Loads the group's app settings for this build and platform, switches the menus from
            // them, and stores the banner address, three policy texts and the geolocation flag in
            // Config. Returns true only on code "0".
            bool blnOk = false;
            // Menus are hidden before anything else, so any failure below, an exception included,
            // leaves only the home menu enabled; ShowMenus restores them only on success.
            HideMenus();
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                // The banner and policy texts are cleared up front so that on failure they stay
                // empty rather than keeping values from an earlier call.
                Config.Banner = "";
                Config.PoliticaCompras = "";
                Config.Cookies = "";
                Config.ProteccionDatos = "";

                var client = new RestClient(wsAppSettings);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                // This call authenticates with a fixed pTOKEN parameter plus the group token, not
                // with the AskForGrant header scheme.
                request.AddParameter("pTOKEN", "YOUR_APP_SETTINGS_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);
                request.AddParameter("pWIFI_MAC", Utils.GetMACWiffi());
                request.AddParameter("pBUILD", Config.BUILD_CONTROL_NUMBER);
                // iOS is sent as "1"; any other runtime platform, Android included, is sent as
                // "0".
                if (Device.RuntimePlatform == Device.iOS)
                {
                    request.AddParameter("pOPERATING_SYSTEM", "1");
                }
                else
                {
                    request.AddParameter("pOPERATING_SYSTEM", "0");
                }

                // For a GET request RestSharp places the added parameters in the query string, so
                // every value above travels in the URL.
                IRestResponse response = client.Execute(request);

                var strContent = response.Content.ToString();
                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(strContent);
                
                try
                {
                    // The reply is read into the AppSettings type, whose properties supply the
                    // menu flags and texts; a body that does not fit that type throws and the
                    // inner catch reports it.
                    AppSettings settings = Newtonsoft.Json.JsonConvert.DeserializeObject<AppSettings>(response.Content);
                    // Geolocation is switched off before the code is checked, so it ends up on
                    // only when a successful reply says so.
                    Config.GeolocalizationStatus = false;
                    if (settings.MESSAGE_CODE == "0")
                    {
                        ShowMenus(settings);

                        // The banner and policy texts are copied as received, so a missing value
                        // in the reply replaces the empty string set earlier with null.
                        Config.Banner = settings.BANNER_URL;
                        Config.PoliticaCompras = settings.PURCHASING_POLICY;
                        Config.Cookies = settings.COOKIES_POLICY;
                        Config.ProteccionDatos = settings.GDPR_POLICY;

                        Config.GeolocalizationStatus = settings.GEOLOCALISATION_STATUS;

                        wsReturnedMessageType = 0;
                        wsReturnedMessage = settings.MESSAGE;
                        blnOk = true;
                    }
                    else
                    {
                        // A failure keeps the menus hidden and reports "(code) message" as type 1.
                        if (settings.MESSAGE_CODE != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + settings.MESSAGE_CODE + ") " + settings.MESSAGE;
                            // Code 5639 keeps the same "(code) message" text but is marked as type
                            // 2; Trim lets a code padded with spaces still match.
                            if (settings.MESSAGE_CODE.ToString().Trim() == "5639")
                            {
                                wsReturnedMessageType = 2;
                            }


                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Customer configuration error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// Send CAC
        /// </summary>
        /// <param name="readedcode"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <returns></returns>
        public static bool CAC(string readedcode,string latitude, string longitude)
        {
            // Sends a scanned QR value and the device position to the access-control endpoint and
            // reports whether access was granted. A success whose reply has BIRTHDAY true is
            // reported as type 2 instead of 0; an empty reply body counts as access denied.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsCAC);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_CAC_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pPHONE_MAC", Utils.GetMACWiffi());
                request.AddParameter("pQR_CODE_VALUE", readedcode);
                // Latitude and longitude are passed as strings exactly as the caller formatted
                // them; nothing here parses or checks them.
                request.AddParameter("pLATTITUDE", latitude);
                request.AddParameter("pLONGITUDE", longitude);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    // An empty body skips all field reads and is reported as "Acces denied" with
                    // type 1.
                    if (str_content != "")
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");
                        bool birthday = false;
                        // BIRTHDAY is optional: when absent the flag stays false, and when present
                        // but not convertible to a boolean, such as a JSON null, the cast throws
                        // and the local catch also leaves it false.
                        if (jsonT.GetValue("BIRTHDAY") != null)
                        {
                            try
                            {
                                birthday = (bool)jsonT.GetValue("BIRTHDAY");
                            }
                            catch
                            {
                                birthday = false;
                            }                            
                        }
                        if (messagecode == "0")
                        {
                            blnOk = true;
                            wsReturnedMessageType = 0;
                            // Example: code "0" with BIRTHDAY true gives a true return, type 2 and
                            // the server message; the same code without the field gives type 0.
                            if (birthday) { wsReturnedMessageType = 2; }
                            
                            wsReturnedMessage = message;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Acces denied";
                            }
                        }
                    }
                    else
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "Acces denied";
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// Send CHECKIN
        /// </summary>
        /// <param name="readedcode"></param>
        /// <returns></returns>
        public static bool CHECKIN(string readedcode)
        {
            // Checks the signed-in user in to an activity by QR code at the active club. Its reply
            // handling, with the BIRTHDAY type 2 case and the empty-body denial, is the same as in
            // CAC.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsCHECKIN);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_RESERVATION_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                // Club and person come from Config, so the values sent are whatever Config holds
                // at the time, normally those RegisterAPP stored on sign-in.
                request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                request.AddParameter("pQR_CODE", readedcode);
                request.AddParameter("pPERSON_ID", Config.UserId);
                // pUSER_CODE is the fixed value "-3" here, the same value the offer, booking,
                // cancel, message, credentials, upload and data-update calls send.
                request.AddParameter("pUSER_CODE", "-3");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    if (str_content != "")
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");
                        bool birthday = false;
                        if (jsonT.GetValue("BIRTHDAY") != null)
                        {
                            try
                            {
                                birthday = (bool)jsonT.GetValue("BIRTHDAY");
                            }
                            catch
                            {
                                birthday = false;
                            }
                        }
                        if (messagecode == "0")
                        {
                            blnOk = true;
                            wsReturnedMessageType = 0;
                            if (birthday) { wsReturnedMessageType = 2; }
                            wsReturnedMessage = message;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Acces denied";
                            }
                        }
                    }
                    else
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "Acces denied";
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// App Grants updating
        /// </summary>
        /// <param name="news"></param>
        /// <param name="clasinfo"></param>
        /// <param name="comercial"></param>
        /// <param name="alerts"></param>
        /// <returns></returns>
        public static bool Appgrants(string news, string clasinfo, string comercial, string alerts, string  alertsreserva)
        {
            // Saves the user's consent choices and the device's push token on the server. The four
            // consent values and the reservation slider value are sent exactly as the caller
            // passes them; the return is true only on code "0".
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                // Result blocks until secure storage answers; the value stored under "deviceID" is
                // sent as the push token, and a missing entry gives null.
                string deviceID = Xamarin.Essentials.SecureStorage.GetAsync("deviceID").Result;

                var client = new RestClient(wsAppGrant);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_APP_GRANTS_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCUSTOMER_PUSH_TOKEN", deviceID);
                request.AddParameter("pWIFI_MAC", Utils.GetMACWiffi());
                request.AddParameter("pCONSENT_NEWS", news);
                request.AddParameter("pCONSENT_CLASS_INFO", clasinfo);
                request.AddParameter("pCONSENT_COMMERCIAL_INFO", comercial);
                request.AddParameter("pCONSENT_ALERT", alerts);
                request.AddParameter("pRESERVATION_SLIDER", alertsreserva);
                request.AddParameter("pPERSON_ID", Config.UserId);
                // The platform is coded the same way as in AppSettings: "1" for iOS, "0" for
                // anything else.
                if(Device.RuntimePlatform == Device.iOS)
                {
                    request.AddParameter("pOPERATING_SYSTEM", "1");
                }
                else
                {
                    request.AddParameter("pOPERATING_SYSTEM", "0");
                }                
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);

                
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");
                    if (messagecode == "0")
                    {
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = message;
                        blnOk = true;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Customer configuration error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }

            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        /// <summary>
        /// Get Active clubs
        /// </summary>
        /// <returns></returns>
        public static bool ActiveClubsGet()
        {
            // Fetches the group's clubs and flattens them into one string stored in both
            // Config.Centres and Config.CentresInfo. Clubs are separated by "»" and the ten fields
            // of each club by "«", in the order code, name, web page, e-mail, phone, geolocation,
            // address, city, zip code and app geolocation.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {

                var client = new RestClient(wsActiveClubs);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_CLUB_LIST_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                // pSTATUS is always "T"; the caller cannot choose which clubs are listed.
                request.AddParameter("pSTATUS", "T");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    // CLUB_LIST is optional: without it the list stays null and a successful reply
                    // stores an empty string in both Config fields.
                    Object clubs_list = jsonT.GetValue("CLUB_LIST");
                    JArray resclubs = null;
                    if (clubs_list != null)
                    {
                        // The token is written back to JSON text and parsed into a separate
                        // JArray; a CLUB_LIST that is not an array makes Parse throw, and the
                        // catch reports it.
                        resclubs = JArray.Parse(clubs_list.ToString());
                    }

                    if (messagecode == "0")
                    {
                        string str = "";
                        if (resclubs != null)
                        {
                            foreach (JObject results in resclubs.Children())
                            {
                                // The separator goes in before every club but the first, so none
                                // trails: two clubs give "01«Club One«…»02«Club Two«…".
                                if (str != "") { str += "»"; }
                                string clubcode = (string)results.GetValue("CLUB_CODE");
                                string name = (string)results.GetValue("NAME");
                                string web = (string)results.GetValue("WEB_PAGE");
                                string mail = (string)results.GetValue("E_MAIL");
                                string phone = (string)results.GetValue("PHONE");
                                string geoloc = (string)results.GetValue("GEOLOCALISATION");
                                string address = (string)results.GetValue("ADDRESS");
                                string city = (string)results.GetValue("CITY");
                                string zip = (string)results.GetValue("ZIP_CODE");
                                string geolocapp = (string)results.GetValue("GEOLOCALISATION_APP");

                                // Missing fields concatenate as empty text, so every record keeps
                                // ten positions and nine "«" separators whatever the reply leaves
                                // out.
                                str += clubcode + "«" + name + "«" + web + "«" + mail + "«" + phone + "«" + geoloc + "«" + address + "«" + city + "«" + zip + "«" + geolocapp;
                            }                        
                        }
                        // Both Config fields receive the same string, replacing what they held
                        // before.
                        Config.Centres = str;
                        Config.CentresInfo = str;
                        // Success is reported here as type 99 rather than 0.
                        wsReturnedMessageType = 99;
                        wsReturnedMessage = message;
                        blnOk = true;
                    }
                    else
                    {
                        // This failure branch has no null-code fallback: a null code concatenates
                        // as empty text, giving "() " followed by the message.
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "(" + messagecode + ") " + message;
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        /// <summary>
        /// GET ZIPCODE INFO
        /// </summary>
        /// <param name="szip"></param>
        /// <returns></returns>
        public static bool GetZipCode(string szip, out string descripcion)
        {
            // Looks up the city name for a zip code in the country held in Config.pcountrycode and
            // returns it through descripcion, which stays "" unless the reply succeeds. Success is
            // reported as type 99.
            bool blnOk = false;
            descripcion = "";
            try
            {
                var client = new RestClient(wsGetZipCode);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_ZIP_CODE_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCOUNTRY_CODE", Config.pcountrycode);
                request.AddParameter("pZIP_CODE", szip);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    if (messagecode == "0")
                    {
                        // CITY_NAME may be absent even on success, in which case descripcion
                        // becomes null rather than "".
                        descripcion = (string)jsonT.GetValue("CITY_NAME");

                        wsReturnedMessageType = 99;
                        wsReturnedMessage = message;
                        blnOk = true;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Customer configuration error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// List Activities
        /// </summary>
        /// <returns></returns>
        public static bool ListReservas(string pclubcode, string pCurrentDate, out string stractivities, out string infodate, out string warninghtml)
        {
            // Lists the activities offered at a club on one date and flattens them into
            // stractivities: records joined by "|", eight fields per record joined by "&".
            // infodate and warninghtml take the reply's DAY_OF_WEEK and WARNING_MESSAGE, and they
            // keep those values even when the code is a failure.
            bool blnOk = false;
            stractivities = "";
            infodate = "";
            warninghtml = "";
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";

            try
            {

                var client = new RestClient(wsListReservas);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_OFFER_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", pclubcode);
                request.AddParameter("pDATE", pCurrentDate);
                // No filter is applied: pFILTER_CODE is always empty.
                request.AddParameter("pFILTER_CODE", "");
                request.AddParameter("pUSER_CODE", "-3");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");
                    string dateinfo = (string)jsonT.GetValue("DAY_OF_WEEK");
                    warninghtml = (string)jsonT.GetValue("WARNING_MESSAGE");
                    // WAITING_QUEUE is read unconditionally: a missing or null value makes the
                    // bool cast throw, and the whole listing is then reported as an error by the
                    // catch. The one value read here is appended to every record.
                    bool sala_espera = (bool)jsonT.GetValue("WAITING_QUEUE");

                    infodate = dateinfo;

                    // The key is looked up as lower-case "activities"; without it a successful
                    // call returns true with an empty stractivities.
                    Object activities_list = jsonT.GetValue("activities");
                    JArray resactivities = null;
                    if (activities_list != null)
                    {
                        resactivities = JArray.Parse(activities_list.ToString());
                    }

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        if (resactivities != null)
                        {
                            foreach (JObject results in resactivities.Children())
                            {
                                string activity_name = (string)results.GetValue("ACTIVITY_NAME");
                                // FREE_PLACES is cast to int just as strictly, so one activity
                                // without it makes the whole call fail.
                                int free_places = (int)results.GetValue("FREE_PLACES");
                                string facilitycode = (string)results.GetValue("FACILITY_CODE");
                                string hour = (string)results.GetValue("ACTIVITY_START_TIME");
                                string duration = (string)results.GetValue("ACTIVITY_DURATION");
                                string activity_ref = (string)results.GetValue("ACTIVITY_REFERENCE");
                                string year = (string)results.GetValue("YEAR");
                                string facility_group = (string)results.GetValue("FACILITY_GROUP");

                                // The duration is appended only when both start time and duration
                                // exist. Example: "09:00" and "45" give "09:00 (45m)"; a missing
                                // duration leaves "09:00".
                                if (hour != null)
                                {
                                    if (duration != null)
                                    {
                                        hour = hour + " (" + duration + "m)";
                                    }
                                }

                                // The activity id joins club code, year and reference with "#":
                                // club "01", year "Y" and reference "123" give "01#Y#123".
                                // Reservar, given such ids joined by "|", sends each with "#"
                                // replaced by "@".
                                string idactivitat = pclubcode + "#" + year + "#" + activity_ref;
                                if (stractivities != "") { stractivities += "|"; }
                                // Field order is reference, name, time text, facility code, free
                                // places, activity id, facility group and the lower-cased
                                // waiting-queue flag, e.g. "123&Yoga&09:00
                                // (45m)&F1&5&01#Y#123&G1&true". Null fields become empty segments.
                                stractivities += activity_ref + "&" + activity_name + "&" + hour + "&" + facilitycode + "&" + free_places.ToString() + "&" +
                                                idactivitat + "&" + facility_group + "&" + sala_espera.ToString().ToLower();
                            }
                        }
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Acces denied";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// Book
        /// </summary>
        /// <param name="pclubcode"></param>
        /// <param name="datereserva"></param>
        /// <param name="stractivities"></param>
        public static bool Reservar(string pclubcode, string datereserva, string stractivities)
        {
            // Books one or more activities for the signed-in user at a club on a date.
            // stractivities is split on "|" and each piece is sent as its own pACTIVITIES_LIST
            // form field with every "#" changed to "@".
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";

            try
            {
                var client = new RestClient(wsReservar);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_RESERVATION_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", pclubcode);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pRESERVATION_DATE", datereserva);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);
                request.AddParameter("pUSER_CODE", "-3");
                // pWAITING_QUEUE is always sent empty.
                request.AddParameter("pWAITING_QUEUE", "");

                // An empty stractivities still yields one element, so one empty pACTIVITIES_LIST
                // field is sent rather than none. Example: "01#Y#123|01#Y#124" sends "01@Y@123"
                // and "01@Y@124".
                string[] listactivities = stractivities.Split('|');
                foreach (var llistat in listactivities)
                {
                    // RestSharp keeps parameters of the same name as separate entries, so the
                    // field appears once per activity, in input order.
                    request.AddParameter("pACTIVITIES_LIST", llistat.Replace("#", "@"));
                }

                            
                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);

                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Reservation error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        /// <summary>
        /// List Reservations
        /// </summary>
        /// <returns></returns>
        public static bool Reserves(string pclubcode, out string stractivities, bool mostra9033)
        {
            // Lists the signed-in user's reservations and flattens them into stractivities:
            // records joined by "#", six fields joined by "&", the last being an id that joins
            // club code, year, reference and activity date with "|". Code 9033 is reported as an
            // error only when mostra9033 is true.
            bool blnOk = false;
            stractivities = "";
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                // The filters are fixed: status "R" with no date option and no date range, so the
                // caller cannot narrow the list.
                string fstatus = "R";
                string fdateop = "";
                string fdlow = "";
                string fdhigh = "";
                pclubcode = "";
                var client = new RestClient(wsReserves);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_RESERVATIONS_GET_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", pclubcode);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pSTATUS", fstatus);
                request.AddParameter("pDATE_OPTION", fdateop);
                request.AddParameter("pDATE_FROM", fdlow);
                request.AddParameter("pDATE_TO", fdhigh);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    // Without the "activities" key a successful reply returns true with an empty
                    // stractivities.
                    Object activities_list = jsonT.GetValue("activities");
                    JArray resactivities = null;
                    if (activities_list != null)
                    {
                        resactivities = JArray.Parse(activities_list.ToString());
                    }

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        if (resactivities != null)
                        {
                            foreach (JObject results in resactivities.Children())
                            {

                                string activity_name = (string)results.GetValue("ACTIVITY_NAME");
                                string reservation_date = (string)results.GetValue("RESERVATION_DATE");
                                string year = (string)results.GetValue("YEAR");
                                string activity_ref = (string)results.GetValue("ACTIVITY_REFERENCE");
                                string status = (string)results.GetValue("RESERVATION_STATUS");
                                string clubname = (string)results.GetValue("CLUB_NAME");
                                string clubcode = (string)results.GetValue("CLUB_CODE");
                                string time = (string)results.GetValue("TIME_FROM");
                                string reservationday = (string)results.GetValue("RESERVED_ACTIVITY_DATE");
                                string reservationstatusday = (string)results.GetValue("RESERVATION_STATUS_DATE");

                                // Example id: club "01", year "Y", reference "123" and activity
                                // date "D" give "01|Y|123|D".
                                string idactivitat = clubcode + "|" + year + "|" + activity_ref + "|" + reservationday;

                                if (stractivities != "") { stractivities += "#"; }
                                // Fields are activity name, reserved activity date, club name,
                                // status, start time and the id; null fields become empty
                                // segments. Separators and field order differ from the string
                                // ListReservas builds.
                                stractivities += activity_name + "&" + reservationday + "&" + clubname + "&" + status + "&" + time + "&" + idactivitat;
                            }
                        }
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            // Every failure code other than 9033 is reported as "(code) message"
                            // with type 1.
                            if (messagecode != "9033")
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                if (mostra9033)
                                {
                                    wsReturnedMessageType = 1;
                                    wsReturnedMessage = "(" + messagecode + ") " + message;
                                }
                                else
                                {
                                    // Example: code 9033 with mostra9033 false returns false, type
                                    // 99 and an empty message; with mostra9033 true it is reported
                                    // like any other failure code.
                                    wsReturnedMessageType = 99;
                                    wsReturnedMessage = "";
                                }
                            }
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Error Loading activities";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// Annul
        /// </summary>
        /// <returns></returns>
        public static bool Anular(string stractivities)
        {
            // Cancels one or more activity reservations for the signed-in user, sending each
            // "|"-separated piece of stractivities as its own pACTIVITIES_LIST field with "#"
            // replaced by "@", the same encoding Reservar uses. No club code is sent with this
            // request.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsAnular);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_RESERVATION_CANCEL_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);
                request.AddParameter("pUSER_CODE", "-3");

                // As in Reservar, an empty input still sends one empty pACTIVITIES_LIST field.
                string[] listactivities = stractivities.Split('|');
                foreach (var llistat in listactivities)
                {
                    request.AddParameter("pACTIVITIES_LIST", llistat.Replace("#", "@"));
                }
                
                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Anulation error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        /// <summary>
        /// Send Message
        /// </summary>
        /// <param name="texto"></param>
        /// <returns></returns>
        public static bool Escribenos(string texto)
        {
            // Sends a free-text message from the signed-in user to the active club and reports the
            // server's answer. The text goes into the form body unchanged.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsCreateQSF);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_QSF_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);
                request.AddParameter("pMESSAGE", texto);
                // The club is the active one held in Config, not one chosen by the caller.
                request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                request.AddParameter("pUSER_CODE", "-3");

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                
                try
                {

                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");
                    if (messagecode == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Reservation error";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        #endregion

        #region BILLS

        /// <summary>
        /// GET BILLS FROM USER
        /// </summary>
        /// <returns></returns>
        public static bool CustomerBillGet(out string strrecibos, string pdatefrom, string pdateto)
        {
            // Fetches the user's bills at the active club between two dates and flattens them into
            // strrecibos: records joined by "#", six fields joined by "&". Code 9033 always
            // becomes type 99 with an empty message and a false return.
            bool blnOk = false;
            strrecibos = "";

            wsReturnedMessageType = 0;
            wsReturnedMessage = "";

            try
            {
                var client = new RestClient(wsCustomerBillGet);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_BILLS_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pDATE_FROM", pdatefrom);
                request.AddParameter("pDATE_TO", pdateto);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);
                // pFLAG is always "A".
                request.AddParameter("pFLAG", "A");

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();


                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    // Without CUSTOMER_INVOICE_LIST a successful reply yields true and an empty
                    // strrecibos.
                    Object bills_list = jsonT.GetValue("CUSTOMER_INVOICE_LIST");
                    JArray resbills = null;
                    if (bills_list != null)
                    {
                        resbills = JArray.Parse(bills_list.ToString());
                    }

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        if (resbills != null)
                        {
                            foreach (JObject results in resbills.Children())
                            {

                                string status = (string)results.GetValue("STATUS");
                                string amount = (string)results.GetValue("AMOUNT_TOTAL");
                                string concept = (string)results.GetValue("CONCEPT");
                                string invoice_code = (string)results.GetValue("BILL_CODE");
                                string status_lit = (string)results.GetValue("STATUS_LIT");
                                // Convert.ToDateTime parses with the current culture before
                                // Config.DateFormat reformats the value; a missing date becomes
                                // DateTime.MinValue, and text that does not parse throws
                                // FormatException, which ends the loop in the catch.
                                string expiration_date = Convert.ToDateTime((string)results.GetValue("EXPIRATION_DATE")).ToString(Config.DateFormat);
                                
                                if (strrecibos != "") { strrecibos += "#"; }
                                // Field order is status code, total amount, concept, bill code,
                                // status text and formatted expiry date.
                                strrecibos += status + "&" + amount + "&" + concept + "&" + invoice_code + "&" + status_lit + "&" + expiration_date;
                            }
                        }
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            // Any failure code except 9033 is shown as "(code) message" with type
                            // 1.
                            if (messagecode != "9033")
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                
                                wsReturnedMessageType = 99;
                                wsReturnedMessage = "";
                            }
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Error Loading Bills";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        #endregion

        #region ACCESS_CARD

        /// <summary>
        /// Send UserID,Password
        /// </summary>
        /// <param name="idmailphone"></param>
        /// <param name="email"></param>
        /// <param name="idperson"></param>
        /// <param name="person"></param>
        /// <param name="dateofbirth"></param>
        /// <returns></returns>
        public static bool CustomerCredentials(string idmailphone, string email, string idperson, string person, string dateofbirth)
        {
            // Asks the server to send the user's intranet credentials after it matches the
            // supplied contact and identity data. Codes 5616 and 5617 count as success like "0",
            // while the returned text keeps the real code.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsCustomerCredentials);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_CREDENTIALS_SEND_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                // This is a GET, so the contact, identity and birth date values travel in the
                // query string.
                request.AddParameter("pID_EMAIL_PHONE", idmailphone);
                request.AddParameter("pEMAIL_PHONE", email);
                request.AddParameter("pID_PERSON_ID_OFFICIAL_ID_CARD", idperson);
                request.AddParameter("pPERSON_ID_OFFICIAL_ID_CARD", person);
                request.AddParameter("pDATE_OF_BIRTH", dateofbirth);
                request.AddParameter("pUSER_CODE", "-3");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");
                    // The mapping works on a copy so the reported text still shows the real code.
                    // Example: code 5617 with message M gives true, type 0 and "(5617) M".
                    string msgaux = messagecode;
                    if (msgaux == "5616") { msgaux = "0"; }
                    if (msgaux == "5617") { msgaux = "0"; }

                    if (msgaux == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = "(" + messagecode + ") " + message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Error sending customer credentials";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        /// <summary>
        /// Send Actual UserID,Password And New UserID,Password
        /// </summary>
        /// <param name="curuser"></param>
        /// <param name="curpass"></param>
        /// <param name="newUserID"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public static bool CustomerCredentialsChange(string curuser, string curpass, string newUserID, string newPassword)
        {
            // Changes the user's intranet user id and password, sending the typed current pair
            // together with the new pair for the signed-in person.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsCustomerCredentialsChange);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_CREDENTIALS_CHANGE_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pPERSON_ID", Config.UserId);
                request.AddParameter("pTYPED_CURRENT_USER_ID", curuser);
                request.AddParameter("pNEW_USER_ID", newUserID);
                // The confirmation fields repeat the new values, so they always equal them; any
                // comparison of a second entry has to happen before this method is called.
                request.AddParameter("pNEW_USER_ID_CONFIRM", newUserID);
                request.AddParameter("pTYPED_CURRENT_PASSWORD", curpass);
                request.AddParameter("pNEW_PASSWORD", newPassword);
                request.AddParameter("pNEW_PASSWORD_CONFIRM", newPassword);
                request.AddParameter("pUSER_CODE", "-3");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        // Success is reported as "(0) message", unlike most calls here that report
                        // only the message.
                        wsReturnedMessage = "(" + messagecode + ") " + message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Error change credentials";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }


        #endregion

        #region DOCUMENTS

        /// <summary>
        /// UPLOAD DOCUMENT
        /// </summary>
        /// <returns></returns>
        public static bool DocumentUpload(string filename, string filecontent, string curuser)
        {
            // Uploads one file for the given person at the active club, with name and content
            // placed straight into the form body. filecontent is sent exactly as given; nothing
            // here encodes it.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsDocumentUpload);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_DOCUMENT_UPLOAD_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                // The person id is the curuser argument, not Config.UserId as in the other calls.
                request.AddParameter("pPERSON_ID", curuser);
                // The document type is the fixed value "71".
                request.AddParameter("pDOCUMENT_TYPE", "71");
                request.AddParameter("pFILE_NAME", filename);
                request.AddParameter("pFILE_CONTENTS", filecontent);
                request.AddParameter("pUSER_CODE", "-3");
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                    string message = (string)jsonT.GetValue("MESSAGE");

                    if (messagecode == "0")
                    {
                        blnOk = true;
                        wsReturnedMessageType = 0;
                        wsReturnedMessage = "(" + messagecode + ") " + message;
                    }
                    else
                    {
                        if (messagecode != null)
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "(" + messagecode + ") " + message;
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Error uploading file";
                        }
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// GET DOCUMENT
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool GetDocument(string url)
        {
            // Downloads a document by its server path, decodes the Base64 DOCUMENT_CONTENTS,
            // writes it to the Documents folder under the last segment of url and asks the
            // platform to open it. The return is true on code "0" even when the content is empty
            // and no file is written.
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                var client = new RestClient(wsGetDocument);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("pTOKEN", "YOUR_GET_DOCUMENT_TOKEN");
                request.AddParameter("pGROUP_TOKEN", Config.pgroupcodetoken);
                request.AddParameter("pURL", url);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);

                var str_content = response.Content.ToString();

                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                
                try
                {
                    if (str_content != "")
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");

                        if (messagecode == "0")
                        {
                            // A missing DOCUMENT_CONTENTS gives null here rather than "".
                            string document = (string)jsonT.GetValue("DOCUMENT_CONTENTS");

                            // An empty content string skips the write and the open, yet the call
                            // still succeeds.
                            if (document != "")
                            {
                                // Path.GetFileName keeps only the part after the last separator,
                                // so a path ending in reports/bill.pdf gives bill.pdf.
                                var filename = Path.GetFileName(url);
                                string localDocumentsPath =
                                     Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); // Documents folder
                                string fpath = Path.Combine(localDocumentsPath, filename); // Create the path.                                
                                // FromBase64String throws FormatException on malformed input,
                                // which the catch reports as type 1.
                                byte[] sourceTxtBin = Convert.FromBase64String(document);

                                // WriteAllBytes replaces any earlier file of the same name without
                                // warning.
                                File.WriteAllBytes(fpath, sourceTxtBin);
                                // The task from OpenAsync is not awaited, so the method returns
                                // without waiting for the viewer to open.
                                Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest()
                                {
                                    File = new Xamarin.Essentials.ReadOnlyFile(fpath)
                                });
                            }
                            blnOk = true;

                            wsReturnedMessageType = 0;
                            wsReturnedMessage = message;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Acces denied";
                            }
                        }
                    }
                    else
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "Acces denied";
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        #endregion


        #region NEW_PROCESS_16_05_2022
        /// <summary>
        /// Requests a fresh service token with the fixed ws-token and group headers and returns it
        /// through newToken. Returns true only on code "0"; otherwise newToken stays "" and the
        /// shared fields hold the reason. On success a missing WS-TOKEN key gives null. Callers
        /// needing a token call this first, and they overwrite its message with their own outcome.
        /// </summary>
        private static bool AskForGrant(ref string newToken)
        {
            bool Result = false;
            newToken = "";
            // Resetting here means a caller's earlier status is lost as soon as it asks for a
            // token.
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {

                var client = new RestClient(wsAskForGrant);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("ws-token", "YOUR_GRANT_WS_TOKEN");
                request.AddHeader("group-token", Config.pgroupcodetoken);
                request.AddParameter("pLANG_CODE", Config.UserLangCode);

                IRestResponse response = client.Execute(request);
                var str_content = response.Content.ToString();
                JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                try
                {
                    // An empty body is reported as "Token Error" without reading any field.
                    if (str_content != "")
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");
                        if (messagecode == "0")
                        {
                            // The token is read from the key WS-TOKEN, upper case with a hyphen,
                            // exactly as written.
                            newToken = (string)jsonT.GetValue("WS-TOKEN");
                            Result = true;

                            wsReturnedMessageType = 0;
                            wsReturnedMessage = message;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Token Error";
                            }
                        }
                    }
                    else
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = "Token Error";
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return Result;
        }

        /// <summary>
        /// Obtains a token, then asks the server for a QR code for the signed-in user; newQR and
        /// info receive the code and the server message on success and stay "" otherwise.
        /// </summary>
        public static bool AskForQR(string pclubcode, ref string newQR, ref string info)
        {
            bool blnOk = false;
            string newToken = "";
            newQR = "";
            info = "";
            // When the token request fails nothing else runs: the return is false and the shared
            // fields keep the explanation AskForGrant stored.
            if (AskForGrant(ref newToken))
            {
                newQR = "";
                wsReturnedMessageType = 0;
                // After a successful token call the shared fields are cleared again, dropping
                // AskForGrant's message before the QR request.
                wsReturnedMessage = "";
                try
                {

                    var client = new RestClient(wsAskForQR);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    // The freshly obtained token goes in the ws-token header, as in RegisterAPP.
                    request.AddHeader("ws-token", newToken);
                    request.AddHeader("group-token", Config.pgroupcodetoken);
                    request.AddParameter("pPERSON_ID", Config.UserId);
                    request.AddParameter("pLANG_CODE", Config.UserLangCode);

                    IRestResponse response = client.Execute(request);
                    var str_content = response.Content.ToString();
                    JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                    try
                    {
                        if (str_content != "")
                        {
                            string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                            string message = (string)jsonT.GetValue("MESSAGE");
                            if (messagecode == "0")
                            {
                                // A missing QR_CODE key on success gives null in newQR while the
                                // return is still true.
                                newQR = (string)jsonT.GetValue("QR_CODE");
                                info = message;
                                blnOk = true;

                                wsReturnedMessageType = 0;
                                wsReturnedMessage = message;
                            }
                            else
                            {
                                if (messagecode != null)
                                {
                                    wsReturnedMessageType = 1;
                                    wsReturnedMessage = "(" + messagecode + ") " + message;
                                }
                                else
                                {
                                    wsReturnedMessageType = 1;
                                    wsReturnedMessage = "QR Error";
                                }
                            }
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "QR Error";
                        }
                    }
                    catch (Exception err)
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = err.Message.ToString();
                    }
                }
                catch (Exception err)
                {
                    wsReturnedMessageType = 1;
                    wsReturnedMessage = err.Message.ToString();
                }
            }
            return blnOk;

        }

        /// <summary>
        /// List Documents
        /// </summary>
        /// <param name="arrDocs"></param>
        /// <returns></returns>
        public static bool ListDocuments(ref JArray arrDocs)
        {
            // Fetches the signed-in user's document list at the active club with a fresh token and
            // returns it through arrDocs, which is null unless the reply succeeds and contains
            // DOCUMENT_LIST.
            bool blnOk = false;
            arrDocs = null;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                string newToken = "";
                // If the token request fails no list request is sent; the return is false and
                // AskForGrant's message stays in place.
                if (AskForGrant(ref newToken)) {

                    var client = new RestClient(wsListDocuments);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddHeader("ws-token", newToken);
                    request.AddHeader("group-token", Config.pgroupcodetoken);
                    request.AddParameter("pCLUB_CODE", Config.UserActiveClubId);
                    request.AddParameter("pPERSON_ID", Config.UserId);
                    request.AddParameter("pLANG_CODE", Config.UserLangCode);

                    IRestResponse response = client.Execute(request);
                    var str_content = response.Content.ToString();
                    JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                    try
                    {
                        if (str_content != "")
                        {
                            string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                            string message = (string)jsonT.GetValue("MESSAGE");
                            if (messagecode == "0")
                            {
                                blnOk = true;

                                Object docs_list = jsonT.GetValue("DOCUMENT_LIST");
                                if (docs_list != null)
                                {
                                    // Re-parsing the token's text gives the caller a JArray
                                    // detached from the reply object; a value that is not an array
                                    // makes Parse throw into the catch.
                                    arrDocs = JArray.Parse(docs_list.ToString());
                                }

                                wsReturnedMessageType = 0;
                                wsReturnedMessage = message;
                            }
                            else
                            {
                                if (messagecode != null)
                                {
                                    wsReturnedMessageType = 1;
                                    wsReturnedMessage = "(" + messagecode + ") " + message;
                                }
                                else
                                {
                                    wsReturnedMessageType = 1;
                                    wsReturnedMessage = "Acces denied";
                                }
                            }
                        }
                        else
                        {
                            wsReturnedMessageType = 1;
                            wsReturnedMessage = "Acces denied";
                        }
                    }
                    catch (Exception err)
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = err.Message.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        #region PERSON_INFORMATION

        /// <summary>
        /// GET PERSON INFO
        /// </summary>
        /// <param name="fullname"></param>
        /// <param name="addrescode"></param>
        /// <param name="zipcode"></param>
        /// <param name="contactphone"></param>
        /// <param name="email"></param>
        /// <param name="mobilephone"></param>
        /// <param name="address"></param>
        /// <param name="city"></param>
        /// <param name="custlang"></param>
        /// <returns></returns>
        public static bool PersonInformationGet(out string fullname,
                                                out string addrescode,
                                                out string zipcode,
                                                out string contactphone,
                                                out string email,
                                                out string mobilephone,
                                                out string address,
                                                out string city,
                                                out string custlang,
                                                out string domestictelf)
        {
            // Reads the signed-in user's contact data with a fresh token and returns ten fields
            // through out parameters. All start as ""; on success each takes the reply value,
            // which is null when its key is missing. Success is reported as type 99.
            bool blnOk = false;
            fullname = "";
            addrescode = "";
            zipcode = "";
            contactphone = "";
            email = "";
            mobilephone = "";
            address = "";
            city = "";
            custlang = "";
            domestictelf = "";
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                string newToken = "";
                // If the token call fails the out parameters stay "" and the return is false, with
                // AskForGrant's message in the shared fields.
                if (AskForGrant(ref newToken))
                {
                    var client = new RestClient(wsPersonInformationGet);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddHeader("ws-token", newToken);
                    request.AddHeader("group-token", Config.pgroupcodetoken);
                    // The country code from Config is sent with the person id; the reply's
                    // CITY_NAME fills city.
                    request.AddParameter("pCOUNTRY_CODE", Config.pcountrycode);
                    request.AddParameter("pPERSON_ID", Config.UserId);
                    request.AddParameter("pLANG_CODE", Config.UserLangCode);

                    IRestResponse response = client.Execute(request);

                    var str_content = response.Content.ToString();

                    JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                    try
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");

                        if (messagecode == "0")
                        {
                            fullname = (string)jsonT.GetValue("FULL_NAME");
                            addrescode = (string)jsonT.GetValue("ADDRESS_CODE");
                            zipcode = (string)jsonT.GetValue("ZIP_CODE");
                            contactphone = (string)jsonT.GetValue("CONTACT_PHONE");
                            email = (string)jsonT.GetValue("E_MAIL");
                            mobilephone = (string)jsonT.GetValue("MOBILE_PHONE");
                            address = (string)jsonT.GetValue("ADDRESS");
                            city = (string)jsonT.GetValue("CITY_NAME");
                            custlang = (string)jsonT.GetValue("CUSTOMER_LANG_CODE");
                            domestictelf = (string)jsonT.GetValue("DOMESTIC_PHONE");

                            wsReturnedMessageType = 99;
                            wsReturnedMessage = message;
                            blnOk = true;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Customer configuration error";
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = err.Message.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        /// <summary>
        /// UPDATE PERSON INFORMATION
        /// </summary>
        /// <param name="fullname"></param>
        /// <param name="addrescode"></param>
        /// <param name="zipcode"></param>
        /// <param name="contactphone"></param>
        /// <param name="email"></param>
        /// <param name="mobilephone"></param>
        /// <param name="address"></param>
        /// <param name="city"></param>
        /// <param name="custlang"></param>
        /// <param name="domestictelf"></param>
        /// <param name="Iban"></param>
        /// <returns></returns>
        public static bool PersonInformationUpdate(string fullname,
                                                string addrescode,
                                                string zipcode,
                                                string contactphone,
                                                string email,
                                                string mobilephone,
                                                string address,
                                                string city,
                                                string custlang,
                                                string domestictelf, 
                                                string Iban)
        {
            // Writes the user's contact data back with a fresh token. The customer language is
            // sent in upper case and, on success, applied locally in lower case: "ca" goes out as
            // "CA" and the app switches to "ca".
            bool blnOk = false;
            wsReturnedMessageType = 0;
            wsReturnedMessage = "";
            try
            {
                string newToken = "";
                if (AskForGrant(ref newToken))
                {
                    var client = new RestClient(wsPersonInformationUpdate);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddHeader("ws-token", newToken);
                    request.AddHeader("group-token", Config.pgroupcodetoken);
                    request.AddParameter("pCOUNTRY_CODE", Config.pcountrycode);
                    request.AddParameter("pPERSON_ID", Config.UserId);
                    request.AddParameter("pFULL_NAME", fullname);
                    request.AddParameter("pMOBILE_PHONE", mobilephone);
                    request.AddParameter("pCONTACT_PHONE", contactphone);
                    request.AddParameter("pE_MAIL", email);
                    // custlang must not be null: ToUpper would throw and the catch would report
                    // the exception text as a failed update.
                    request.AddParameter("pCUSTOMER_LANG_CODE", custlang.ToUpper());
                    request.AddParameter("pADDRESS_CODE", addrescode);
                    request.AddParameter("pADDRESS", address);
                    request.AddParameter("pZIP_CODE", zipcode);
                    request.AddParameter("pDOMESTIC_PHONE", domestictelf);
                    // The IBAN goes to the server only; nothing in this class stores it.
                    request.AddParameter("pIBAN", Iban);
                    request.AddParameter("pLANG_CODE", Config.UserLangCode);
                    request.AddParameter("pUSER_CODE", "-3");

                    IRestResponse response = client.Execute(request);

                    var str_content = response.Content.ToString();
                    JObject jsonT = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_content);
                    try
                    {
                        string messagecode = (string)jsonT.GetValue("MESSAGE_CODE");
                        string message = (string)jsonT.GetValue("MESSAGE");

                        if (messagecode == "0")
                        {
                            // An empty language leaves the app's current language as it was.
                            if (custlang != "")
                            {
                                // The switch happens only after the server accepted the update, so
                                // a rejected change never alters the local language.
                                Config.SetLanguage(custlang.ToLower(), false);
                            }
                            wsReturnedMessageType = 0;
                            wsReturnedMessage = message;
                            blnOk = true;
                        }
                        else
                        {
                            if (messagecode != null)
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "(" + messagecode + ") " + message;
                            }
                            else
                            {
                                wsReturnedMessageType = 1;
                                wsReturnedMessage = "Customer configuration error";
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        wsReturnedMessageType = 1;
                        wsReturnedMessage = err.Message.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                wsReturnedMessageType = 1;
                wsReturnedMessage = err.Message.ToString();
            }
            return blnOk;
        }

        #endregion

        #endregion


    }
}
