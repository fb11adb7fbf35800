namespace Bellario.Clases
{
    /// <summary>
    /// The app's pictures (logos, member cards, menu icons), embedded as base64 image files.
    /// The artwork is not part of this repository: every picture is a blank placeholder.
    /// </summary>
    public static class Base64Images
    {
        private const string Blank = "R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==";

        public const string PRO_logoclientb64 = Blank;
        public const string PRO_carnetnormal = Blank;
        public const string PRO_carnetvip = Blank;
        public const string LOGO_Zentevik = Blank;
        public const string CDF_logoclientb64 = Blank;
        public const string CDF_carnetnormal = Blank;
        public const string CDF_carnetvip = Blank;
        public const string EFI_logoclientb64 = Blank;
        public const string EFI_carnetnormal = Blank;
        public const string EFI_carnetvip = Blank;
        public const string AJT_logoclientb64 = Blank;
        public const string AJT_carnetnormal = Blank;
        public const string AJT_carnetvip = Blank;
        public const string imgHappy = Blank;
        public const string imgTextosLegals = Blank;
        public const string imgReservas = Blank;
        public const string imgConfigura = Blank;
        public const string imgCarnet = Blank;
        public const string imgSortir = Blank;
        public const string imgHomePage = Blank;
        public const string imgAnulaciones = Blank;
        public const string imgEscribenos = Blank;
        public const string imgRecibos = Blank;
        public const string imgQR = Blank;
        public const string imgNFC = Blank;
        public const string imgClub = Blank;
        public const string imgMisDatos = Blank;
        public const string imgCredenciales = Blank;
        public const string imgCovid = Blank;
        public const string imgDocuments = Blank;
        public const string imgQRGenerator = Blank;
    }
}
