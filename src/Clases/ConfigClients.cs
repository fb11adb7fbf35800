/*
 * Holds one client's branding in public static fields: app name, group code and token, logo and
 * card images with sizes and text colours, and website. The IdClient setter writes all of them
 * together. Callers pick a client by assigning IdClient and then read the m-prefixed fields.
 * Nothing here links these fields to the similar ones in Config, and the colours are
 * System.Drawing colours.
 */
using System;
using System.Drawing;

namespace Bellario.Clases
{
    public static class ConfigClients
    {
        /// <summary>
        /// These starting values last only until IdClient is first assigned; any direct change to
        /// these fields is overwritten by the next IdClient assignment.
        /// </summary>
        public static string mIdClient = "";
        public static string mnomapp = "";
        public static string mpgroupcodeapp = "";
        public static string mpgroupcodetoken = "";
        public static string mlogoclientb64 = "";
        /// <summary>
        /// The setter's default branding also writes 300 by 300; "pro" changes it to 500 high by
        /// 400 wide, and "ajt" to 300 high by 500 wide.
        /// </summary>
        public static int mlogoclientHeight = 300;
        public static int mlogoclientWidth = 300;
        public static string mlogoclientText = "";
        public static string mlogozentevikb64 = "";
        public static string mcarnetnormal = "";
        public static string mcarnetvip = "";
        public static Color mcarnetnormalTextColor = Color.Black;
        public static Color mcarnetvipTextColor = Color.Black;
        public static string murlclient = "";

        /// <summary>
        /// Every assignment first resets all fields to the default CDF branding and then overrides
        /// them for efi, pro or ajt. The match ignores case. An unknown code keeps CDF; the getter
        /// returns the code as it was given.
        /// </summary>
        public static string IdClient
        {
            get
            {
                return mIdClient;
            }
            set
            {
                // Stored exactly as passed: "PRO" stays "PRO" even though the match below uses the
                // lower-case form.
                mIdClient = value;
                // For example, "xyz" leaves mnomapp as "Municipal Sports Centre" and
                // mpgroupcodeapp as "CDF".
                mnomapp = "Municipal Sports Centre";

                mpgroupcodeapp = "CDF";
                mpgroupcodetoken = "YOUR_CDF_GROUP_TOKEN";

                mlogoclientb64 = Base64Images.CDF_logoclientb64;
                mlogoclientHeight = 300;
                mlogoclientWidth = 300;
                mlogoclientText = "";
                
                mlogozentevikb64 = Base64Images.LOGO_Zentevik;

                mcarnetnormal = Base64Images.CDF_carnetnormal;
                mcarnetvip = Base64Images.CDF_carnetvip;
                mcarnetnormalTextColor = Color.Black;
                mcarnetvipTextColor = Color.Black;

                murlclient = "https://www.sportscentre.example/ca/";

                // A null value throws here, after the code and the default branding have already been written.
                switch (value.ToLower())
                {

                    // Each case overwrites every field the defaults wrote, so once a case matches
                    // no default value survives.
                    case "efi":
                        mnomapp = "Valrinex APP";

                        mpgroupcodeapp = "EFI";
                        mpgroupcodetoken = "YOUR_EFI_GROUP_TOKEN";

                        mlogoclientb64 = Base64Images.EFI_logoclientb64;
                        mlogoclientHeight = 300;
                        mlogoclientWidth = 300;
                        mlogoclientText = "Tot valrinex a la teva mà";
                        
                        mlogozentevikb64 = Base64Images.LOGO_Zentevik;

                        mcarnetnormal = Base64Images.EFI_carnetnormal;
                        mcarnetvip = Base64Images.EFI_carnetvip;
                        mcarnetnormalTextColor = Color.Black;
                        mcarnetvipTextColor = Color.Black;

                        murlclient = "https://www.fitnessclubs.example/";

                        break;

                    // The group code "PRO" equals Config.pgroupcodeapp, but the two classes are
                    // not connected: assigning IdClient changes no field in Config.
                    case "pro":
                        mnomapp = "PARK-APP";

                        mpgroupcodeapp="PRO";
                        mpgroupcodetoken="YOUR_PRO_CLIENT_TOKEN";

                        mlogoclientb64 = Base64Images.PRO_logoclientb64;
                        mlogoclientHeight = 500;
                        mlogoclientWidth = 400;
                        mlogoclientText = "";
                        
                        mlogozentevikb64 = Base64Images.LOGO_Zentevik;

                        mcarnetnormal = Base64Images.PRO_carnetnormal;
                        mcarnetvip = Base64Images.PRO_carnetvip;
                        mcarnetnormalTextColor = Color.Black;
                        mcarnetvipTextColor = Color.Black;

                        murlclient = "https://www.sportspark.example";

                        break;

                    case "ajt":
                        mnomapp = "Town Swimming Pools";

                        mpgroupcodeapp = "AJT";
                        mpgroupcodetoken = "YOUR_AJT_GROUP_TOKEN";

                        mlogoclientb64 = Base64Images.AJT_logoclientb64;
                        mlogoclientHeight = 300;
                        mlogoclientWidth = 500;
                        mlogoclientText = "";
                        
                        mlogozentevikb64 = Base64Images.LOGO_Zentevik;

                        mcarnetnormal = Base64Images.AJT_carnetnormal;
                        mcarnetvip = Base64Images.AJT_carnetvip;
                        mcarnetnormalTextColor = Color.Black;
                        mcarnetvipTextColor = Color.Black;

                        murlclient = "https://www.townpools.example/municipal-pools";

                        break;

                }
            }
        }


    }
}
