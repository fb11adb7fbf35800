/*
 * Holds a flat set of settings values: six text properties followed by twenty-two boolean flags,
 * each with a public getter and setter. The class has no logic, validation or explicit defaults,
 * so every value is whatever the caller last assigned, or the language default otherwise.
 */
namespace Bellario.Clases {
    public class AppSettings {
        /// <summary>
        /// Until assigned, each string property here is null rather than empty, so readers must
        /// handle null.
        /// </summary>
        public string MESSAGE_CODE { get; set; }
        public string MESSAGE { get; set; }
        public string BANNER_URL { get; set; }
        public string PURCHASING_POLICY { get; set; }
        public string COOKIES_POLICY { get; set; }
        public string GDPR_POLICY { get; set; }
        /// <summary>
        /// Each flag from here on defaults to false, so an unassigned flag reads as false.
        /// </summary>
        public bool GEOLOCALISATION_STATUS { get; set; }
        public bool ACCESS_QR { get; set; }
        public bool ACCESS_NFC { get; set; }
        public bool DYNAMIC_QR { get; set; }
        public bool ACTIVITY_RESERVATION { get; set; }
        public bool ACTIVITY_CHECKIN { get; set; }
        public bool ACTIVITY_ANNUL { get; set; }
        public bool COURT_BOOKING { get; set; }
        public bool COURT_ANNUL { get; set; }
        public bool MY_CLUB { get; set; }
        public bool BRAND_CLUBS { get; set; }
        public bool LOG_TO { get; set; }
        public bool ZENTEVIK { get; set; }
        public bool DATA_UPDATE { get; set; }
        public bool CUSTOMER_CARD { get; set; }
        public bool CUSTOMER_BILLS { get; set; }
        public bool CUSTOMER_DOCUMENTS { get; set; }
        public bool LOGIN_CREDENTIALS { get; set; }
        public bool COVID { get; set; }
        public bool CONTACT_US { get; set; }
        public bool SETTINGS { get; set; }
        public bool LEGAL_MENTIONS { get; set; }
    }
}
