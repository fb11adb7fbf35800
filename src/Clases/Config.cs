/*
 * Central static store for app-wide settings. Fixed branding values (logo, card images, app name,
 * URLs) are held in fields. Per-user and per-device values are properties that read and write one
 * string entry each through Settings.GetConfig and Settings.SaveConfig under fixed keys, with
 * booleans stored as strings and converted in each getter and setter. The nested Language class
 * keeps six parallel '#'-separated translation rows. SetLanguage saves the chosen code and calls
 * Language.CreateStrings to pick a row index and date and number formats; GetLang then finds a
 * key's position in IndexTextes and returns the text at the same position in the active row.
 * DesRegistrar clears the login-related entries in one call.
 */
using System;
using Poz1.NFCForms.Abstract;
using Xamarin.Forms;

namespace Bellario.Clases
{
    public static class Config
    {
        public static String BUILD_CONTROL_NUMBER = "2024-02-24 19:14:00";

        public static bool TEST_MODE = false;

        public static string pcountrycode = "ESP";
       
        /// <summary>
        /// App name appended to page titles by GetTitleApp, e.g. GetTitleApp("Reservas") returns
        /// "Reservas | PARK-APP".
        /// </summary>
        public static string nomapp = "PARK-APP";

        public static string pgroupcodeapp = "PRO";
        public static string pgroupcodetoken = "YOUR_PRO_GROUP_TOKEN";

        /// <summary>
        /// GetLogoClient returns this field as it currently stands, so reassigning it at runtime
        /// changes what every later caller receives; the size and text fields below are separate
        /// values stored next to it.
        /// </summary>
        public static string logoclientb64 = Base64Images.PRO_logoclientb64;
        public static int logoclientHeight = 400;
        public static int logoclientWidth = 400;
        public static string logoclientText = "";

        public static string logozentevikb64 = Base64Images.LOGO_Zentevik;

        /// <summary>
        /// Card images chosen by GetCarnetClient: carnetvip for user type "V", carnetnormal for
        /// "F". The text colours are Xamarin.Forms colours, while ConfigClients uses System.Drawing
        /// colours.
        /// </summary>
        public static string carnetnormal = Base64Images.PRO_carnetnormal;
        public static string carnetvip = Base64Images.PRO_carnetvip;
        public static Xamarin.Forms.Color carnetnormalTextColor = Color.Black;
        public static Xamarin.Forms.Color carnetvipTextColor = Color.Black;

        public static string urlclient = "https://www.sportspark.example/";
        public static string urlzentevik = "https://www.appmaker.example/";

        /// <summary>
        /// Built once, when the static fields are initialised, so it reads "PRO#PID#" and does not
        /// follow later changes to pgroupcodeapp. Static initialisers run in textual order, so this
        /// line must stay below pgroupcodeapp; above it, the concatenation would see null and
        /// produce "#PID#".
        /// </summary>
        public static string QR_CARNET = pgroupcodeapp + "#PID#";

        /// <summary>
        /// Fallback code used by UserLangCode when no "userlangcode" entry is stored. It is not
        /// what SetLanguage saves, which goes to the "curlang" key.
        /// </summary>
        public static string language = "CAT";
        /// <summary>
        /// Row of Language.Textes read by GetLang. It stays -1 until Language.CreateStrings runs,
        /// and GetLang uses it directly as an array index, so CreateStrings (normally through
        /// SetLanguage) must run before any text lookup.
        /// </summary>
        public static int curlangidx = -1;
        /// <summary>
        /// Both formats stay empty until CreateStrings sets them from the language switch, e.g.
        /// "pol" gives "dd.MM.yyyy" and "pl-PL".
        /// </summary>
        public static string DateFormat = "";
        public static string NumberFormat = "";

        public static string GetLogoClient()
        {
            return logoclientb64;
        }

        public static string GetCarnetClient()
        {
            // Exact, case-sensitive comparison on the user type, read again from Settings on each
            // check. "v", "L" or an empty value all fall through to the empty string, so callers
            // must treat "" as no card image.
            if (TipusUsuari == "V")
            {
                return carnetvip;
            }
            else if (TipusUsuari == "F")
            {
                return carnetnormal;
            }
            else
            {
                return "";
            }
        }

        public static string GetTitleApp(string nombreopcion)
        {
            return nombreopcion + " | " + nomapp;
        }

        public static string PoliticaCompras
        {
            get
            {
                // The legal texts are kept as raw strings under "politicacompras", "cookies" and
                // "protecciondatos". Each getter returns whatever was last saved, with no copy
                // cached in this class, so every read goes to Settings.
                return Settings.GetConfig("politicacompras");
            }
            set
            {
                Settings.SaveConfig("politicacompras", value);
            }
        }

        public static string Cookies
        {
            get
            {
                return Settings.GetConfig("cookies");
            }
            set
            {
                Settings.SaveConfig("cookies", value);
            }
        }

        public static string ProteccionDatos
        {
            get
            {
                return Settings.GetConfig("protecciondatos");
            }
            set
            {
                Settings.SaveConfig("protecciondatos", value);
            }
        }

        #region idiomas

        public static bool GeolocalizationStatus{
            get{
                // The getter lowers the stored text before comparing, so "true" in any case reads
                // as true and any other stored value, including an empty one, reads as false.
                var geostatus = Settings.GetConfig("geostatus");
                if (geostatus.ToLower() == "true")
                {
                    return true;
                }
                return false;
            }
            set
            {   
                // bool.ToString gives "True" or "False"; lowering it writes "true" or "false", the
                // form the getter looks for.
                Settings.SaveConfig("geostatus", value.ToString().ToLower());
            }
        }

        ///<summary>
        ///Obtiene el idioma actual guardado
        ///<para>Return idioma actual</para>
        ///</summary>
        public static string getcurrentlanguage(){
            // Returns the raw "curlang" entry, which SetLanguage always writes in lower case (e.g.
            // "esp"). Reading it does not rebuild the text rows or change curlangidx.
            return Settings.GetConfig("curlang");
        }

        ///<summary>
        ///Establece el idioma actual de la aplicacion
        ///<para>idlang es el codigo del idioma, reload indica si hay que cargar de nuevo la app</para>
        ///</summary>
        public static void SetLanguage(string idlang, bool reload){
            // Saved in lower case, so getcurrentlanguage returns the same spelling whatever case
            // the caller passed. A null idlang throws here, before anything is saved.
            Settings.SaveConfig("curlang", idlang.ToLower());
            // Sets curlangidx and the formats right away, so GetLang already returns the new
            // language even when reload is false.
            Config.Language.CreateStrings(idlang);
            if (reload)
            {
                Xamarin.Forms.Application.Current.Quit();
                Xamarin.Forms.Application.Current.MainPage = new Principal();
            }
        }

        ///<summary>
        ///Devuelve el texto del idioma actual.
        ///<para>Clave es la referencia del texto a devolver.</para>
        ///</summary>
        public static string GetLang(string clave)
        {
            // Needs curlangidx to have been set by CreateStrings; the lookup itself is done by
            // Language.GetLang.
            return Config.Language.GetLang(clave);
        }

        ///<summary>
        ///Documento de identificacion del usuario registrado.
        ///<para>Devuelve un String con el documento.</para>
        ///</summary>
        public static string USERAPPKEY
        {
            get
            {
                // Each user property below reads or writes one Settings key per call and keeps no
                // local copy, so a value saved elsewhere under the same key is seen at once.
                // DesRegistrar resets most of them to an empty string.
                return Settings.GetConfig("userappkey");
            }
            set
            {
                Settings.SaveConfig("userappkey", value);
            }
        }

        ///<summary>
        ///Usuario del sistema del usuario registrado.
        ///<para>Devuelve un String con el usuario.</para>
        ///</summary>
        public static string USERAPP
        {
            get
            {
                return Settings.GetConfig("userapp");
            }
            set
            {
                Settings.SaveConfig("userapp", value);
            }
        }

        public static string APPRegistered
        {
            get
            {
                // Registration flag kept as free text; the only value this class itself writes is
                // the empty string from DesRegistrar.
                return Settings.GetConfig("appregistered");
            }
            set
            {
                Settings.SaveConfig("appregistered", value);
            }
        }

        ///<summary>
        ///Id del usuario registrado.
        ///<para>Devuelve un String con el ID del usuario.</para>
        ///</summary>
        public static string UserId
        {
            get
            {
                return Settings.GetConfig("userid");
            }
            set
            {
                Settings.SaveConfig("userid", value);
            }
        }

        ///<summary>
        ///Nombre del usuario registrado.
        ///<para>Devuelve un String con el nombre del usuario.</para>
        ///</summary>
        public static string UserName
        {
            get
            {
                return Settings.GetConfig("username");
            }
            set
            {
                Settings.SaveConfig("username", value);
            }
        }

        public static string UserLangCode
        {
            get
            {
                // Fallback chain: the stored "userlangcode" entry, else the language field
                // upper-cased, else "CAT". The result is always upper-cased. Example: nothing
                // stored and language "cat" gives "CAT"; stored "esp" gives "ESP". The setter
                // saves the value as given, so a read can differ in case from what was written.
                string resultado = Settings.GetConfig("userlangcode");
                if (resultado == "")
                {
                    resultado = language.ToUpper();
                    if (resultado == "")
                    {
                        resultado = "CAT";
                    }
                }
                return resultado.ToUpper();
            }
            set
            {
                Settings.SaveConfig("userlangcode", value);
            }
        }

        ///<summary>
        ///Club activo del usuario registrado.
        ///<para>Devuelve un String con el club activo.</para>
        ///</summary>
        public static string UserActiveClub
        {
            get
            {
                return Settings.GetConfig("useractiveclub");
            }
            set
            {
                Settings.SaveConfig("useractiveclub", value);
            }
        }

        ///<summary>
        ///Guarda el Codigo del club Activo.
        ///</summary>
        public static string UserActiveClubId
        {
            get
            {
                return Settings.GetConfig("useractiveclubid");
            }
            set
            {
                Settings.SaveConfig("useractiveclubid", value);
            }
        }

        public static string UserPais
        {
            get
            {
                return Settings.GetConfig("userpais");
            }
            set
            {
                Settings.SaveConfig("userpais", value);
            }
        }

        ///<summary>
        ///Indica si el usuario ha iniciado sesion.
        ///<para>Devuelve True si hay una sesion iniciada.</para>
        ///</summary>
        public static bool UserLogged
        {
            get
            {
                // Only an upper-case "S" counts as logged in. The setter writes "S" for true and
                // an empty string for false, so a stored lower-case "s" reads as false.
                string resultado = Settings.GetConfig("userlogged");
                if (resultado == "S") { // Check if Logged
                    return true;
                }
                return false;
            }
            set
            {
                string _resultado = "";
                if (value == true) { _resultado = "S"; /* Set Log */  }
                Settings.SaveConfig("userlogged", _resultado);
            }
        }

        ///<summary>
        ///Logo personalizado del usuario
        ///</summary>
        public static string UserCustomLogo
        {
            get
            {
                return Settings.GetConfig("customlogo");
            }
            set
            {
                Settings.SaveConfig("customlogo", value);
            }
        }

        public static string UserBrandGroupCode
        {
            get
            {
                return Settings.GetConfig("brandgroupcode");
            }
            set
            {
                Settings.SaveConfig("brandgroupcode", value);
            }
        }

        ///<summary>
        ///Recupera datos de inicio de sesion guardados
        ///<para>Devuelve un bool True para recordar Login y False para NO recordar. </para>
        ///</summary>
        public static bool SaveLogin
        {
            get
            {
                // Unlike UserLogged, this check lowers the stored value first, so "s" and "S" both
                // read as true. The setter writes "s" or an empty string.
                String guardarlogin = Settings.GetConfig("savelogin");
                if (guardarlogin.ToLower() == "s")
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    Settings.SaveConfig("savelogin", "s");
                }
                else
                {
                    Settings.SaveConfig("savelogin", "");
                }
            }
        }

        ///<summary>
        ///Tipo de Usuario
        ///<para>Identifica el tipo de Usuario V, F, L</para>
        ///</summary>
        public static string TipusUsuari
        {
            get
            {
                // Stored under "UserType". GetCarnetClient compares it exactly against "V" and
                // "F", and DesRegistrar clears it.
                return Settings.GetConfig("UserType");
            }
            set
            {
                Settings.SaveConfig("UserType", value);
            }
        }

        ///<summary>
        ///Listado de Centros que el usuario puede visualizar
        ///</summary>
        public static string Centres
        {
            get
            {
                // The centre list and centre info are stored and returned as opaque strings; this
                // class never parses them.
                return Settings.GetConfig("centresacces");
            }
            set
            {
                Settings.SaveConfig("centresacces", value);
            }
        }

        ///<summary>
        ///Informacion de los Centros del usuario
        ///</summary>
        public static string CentresInfo
        {
            get
            {
                return Settings.GetConfig("centresinfo");
            }
            set
            {
                Settings.SaveConfig("centresinfo", value);
            }
        }

        #endregion idiomas

        public static string Banner
        {
            get
            {
                return Settings.GetConfig("bannerurl");
            }
            set
            {
                Settings.SaveConfig("bannerurl", value);
            }
        }

        public static void DesRegistrar()
        {
            // Clears the identity, registration, login, centre, club and user-type entries.
            // UserLangCode, UserPais, UserCustomLogo, UserBrandGroupCode, SaveLogin,
            // CentroSeleccionado, the legal texts, the alert entries and the language setting are
            // left as they are, so they survive a deregistration. Setting UserLogged to false
            // stores an empty string.
            USERAPPKEY = "";
            USERAPP = "";
            APPRegistered = "";
            CentresInfo = "";
            Centres = "";
            UserLogged = false;
            UserName = "";
            UserId = "";
            UserActiveClub = "";
            UserActiveClubId = "";
            TipusUsuari = "";
            
        }

        public static Boolean Zentevik()
        {
            // Exact, case-sensitive test on Config.pgroupcodeapp, which is initialised to "PRO",
            // so this returns false unless that field is reassigned. It does not read
            // ConfigClients.mpgroupcodeapp.
            if (Config.pgroupcodeapp == "EFI")
            {
                return true;
            }
            return false;
        }

        public static string CentroSeleccionado
        {
            get
            {
                // The selected centre is kept under "curcentre", separate from the "centresacces"
                // list held by Centres.
                return Settings.GetConfig("curcentre");
            }
            set
            {
                Settings.SaveConfig("curcentre", value);
            }
        }

        #region Alertas
        public static string Novetats
        {
            get
            {
                // Each property in this region keeps one string under its own key (novetats,
                // infoclases, comunicats, alerts, alertsreserva, comercial) and returns it
                // unchanged.
                return Settings.GetConfig("novetats");
            }
            set
            {
                Settings.SaveConfig("novetats", value);
            }
        }

        ///<summary>
        ///Informacion sobre clases de los centros
        ///</summary>
        public static string InformacioClases
        {
            get
            {
                return Settings.GetConfig("infoclases");
            }
            set
            {
                Settings.SaveConfig("infoclases", value);
            }
        }

        ///<summary>
        ///Comunicados para el usuario.
        ///</summary>
        public static string Comunicacions
        {
            get
            {
                return Settings.GetConfig("comunicats");
            }
            set
            {
                Settings.SaveConfig("comunicats", value);
            }
        }

        ///<summary>
        ///Alertas para el usuario.
        ///</summary>
        public static string Alertas
        {
            get
            {
                return Settings.GetConfig("alerts");
            }
            set
            {
                Settings.SaveConfig("alerts", value);
            }
        }

        ///<summary>
        ///Alertas de reservas para el usuario.
        ///</summary>
        public static string AlertasReserva
        {
            get
            {
                return Settings.GetConfig("alertsreserva");
            }
            set
            {
                Settings.SaveConfig("alertsreserva", value);
            }
        }

        ///<summary>
        ///Comunicados comerciales.
        ///</summary>
        public static string Comercial
        {
            get
            {
                return Settings.GetConfig("comercial");
            }
            set
            {
                Settings.SaveConfig("comercial", value);
            }
        }

        #endregion

        ///<summary>
        ///Clase para mostrar mensajes con idioma seleccionado
        ///<para>Devuelve la cadena del id requerido en el idioma seleccionado actualmente</para>
        ///</summary>
        public static class Language
        {

            /// <summary>
            /// Six translation rows, filled by CreateStrings and chosen by curlangidx: 0 Catalan, 1
            /// Spanish, 2 English, 3 French, 4 Polish, 5 Slovenian. Lookups go by position only, so
            /// each row must hold its fields in the same order as IndexTextes.
            /// </summary>
            static string[] Textes = new string[6];


            /// <summary>
            /// Key list whose '#'-separated positions line up with the fields of every Textes row.
            /// Adding a key means adding a field at the same position in all six rows; a key whose
            /// position is past the end of a shorter row throws when looked up in that row.
            /// </summary>
            public static string IndexTextes = "bienvenido#inicio#reservas#club#fecha#actividad#horario#sala#disponibles#reservar#anular#anulaciones#faltandatos#noautorizadoreservas#pagos#pagar#fechaini#fechafin#concepto#estado#importe#idioma#reservaacti#misreservas#misrecibos#escribenos#accesonfc#accesoqr#tuclub#clubs#conectaclub#tusdatos#carnet#entradas#config#legal#novetats#infoclases#comunicacions#alertes#login#tutelf#tucodigo#zentevik#enviar#maxescriunos#infoescriunos#navegar#guardar#nombre#email#mobil#contactotelf#direccion#codpostal#telfcasa#politicacompras#cookies#protecciondatos#sortir#comercial#espacios#tipologia#reservall#revervpis#revervsal#reservdir#reservout#horariodur#recoverkey#soli#telfmov#ecorreu#nif#passport#identi#fecna#credencials#nouident#nouidentconf#novaclau#novaclauconf#covid#checkcovid#persona1#persona2#persona3#anularespais#obs#abonat#convidat#m1reserva#m2reserva#recordaruser#oblidauser#clickbutton#alertesreserva#checkinactivitats#docsuser#document#genqr#newqr";

            public static string GetLang(string clave)
            {
                // Returned when the key is not in the list: "*" followed by the key, e.g.
                // GetLang("xyz") returns "*xyz".
                string resultado = "*" + clave;
                // The key list and the active row are split again on every call. The loop does not
                // stop at the first match, so if a key appeared twice the later position would
                // win.
                String[] claves = IndexTextes.Split('#');
                for (int num = 0; num < claves.Length; num++)
                {
                    if (claves[num] == clave)
                    {
                        // Position num in the key list maps to position num in the active row.
                        // Example: "inicio" is field 1, so with curlangidx 1 this returns
                        // "Inicio". With curlangidx still -1 this indexing throws.
                        resultado = Textes[curlangidx].Split('#')[num];
                    }
                }
                return resultado;
            }

            public static void CreateStrings(String idlang)
            {
                // All six rows are rebuilt on every call whatever idlang is; only curlangidx, set
                // below, decides which row GetLang reads.
                Textes[0] = "Tot valrinex a la teva mà#Inici#Reserves#Club#Data#Activitat#Horari#Sala#PD#Reservar#Anul·lar#Anul·lacions#Falten dades#Sense autorització per fer reserves a aquest club#Rebuts#Pagar#Des de data#Fins data#Concepte#Estat#Import#Idioma#Reservar activitats#Les meves activitats#Rebuts#Escriu-nos#Accés NFC#Accés QR#El teu club#Clubs Valrinex#Conecta't a Valrinex#Actualitza les teves dades#El meu carnet#Entrades a clubs i piscines#Configuració#Textos Legals#Novetats#Informació sobre classes#Comunicacions de servei#Missatges d'alerta#Autenticació requerida#Usuari#Contrasenya#Zentevik#Enviar#escriu-nos, màxim 250 caràcters#Tens algun comentari ? Un suggeriment ? Alguna queixa ? Si es així, ets al lloc correcte. Escriu - nos i et respondrem!#Navegar#Guardar#nom#e-correu#mòbil#tel contacte#adreça#codi postal#telf. casa#Política de compres#Cookies#Protecció de dades#Sortir#Comunicacions comercials#Reservar pista#Tipologia#Totes#Piscina#Sala fitness#Dirigides#Exterior#Hora d'inici#Claus d'accés oblidades?#Sol·licitut d'identificadors d'accés#Telèfon mòbil#Correu electrònic#Nif#Passaport#Identificador client#Data naixement#Credencials d'accés#nou identificador#confirmar identificador#nova clau d'accés#confirmar clau#Certificat COVID#Certifico sota la meva responsabilitat que el document que entrego correspon al meu certificat de vacunació contra la Covid 19 i que aquest document es plenament vàlid en el moment de la seva entrega.#Participant 1#Participant 2#Participant 3#Les meves pistes#Observacions#Abonat#Convidat#La instal·lació es reserva el dret de modificar la pista reservada. Haurás de verificar la teva pista quan arribis a l'equipament, a través de l'apartat, Les meves pistes.#Les condicions en  el temps de joc poden variar en funció del nombre de jugadors i la disponibilitat de la pista.#Recordar dades de connexió#Oblidar dades de connexió#Si us plau, premi el botó per iniciar la lectura#Reserva d'activitats#Check-In activitats#Els meus documents#Document#Sol·licitar QR#Nou QR";
                Textes[1] = "Todo valrinex en tu mano#Inicio#Reservas#Club#Fecha#Actividad#Horario#Sala#PD#Reservar#Anular#Anulaciones#Faltan datos#Sin autorización para hacer reservas en este club#Recibos#Pagar#Desde fecha#Hasta fecha#Concepto#Estado#Importe#Idioma#Reservar actividades#Mis actividades#Recibos#Escríbenos#Acceso NFC#Acceso QR#Tu club#Clubs Valrinex#Conéctate a Valrinex#Actualiza tus datos#Mi carnet#Entradas clubes y piscinas#Configuración#Textos Legales#Novedades#Información sobre clases#Comunicaciones de servicio#Mensajes de alerta#Autentificación requerida#Usuario#Contraseña#Zentevik#Enviar#escribenos, máximo 250 caracteres#¿ Tienes algún comentario? Una sugerencia ? ¿ Alguna queja? Si es así, estás en el lugar correcto. Escríbenos y te responderemos!#Navegar#Guardar#nombre#e-mail#mobil#contacto telf#dirección#codigo postal#telf. casa#Política de compras#Cookies#Protección de datos#Salir#Comunicaciones comerciales#Reservar pista#Tipologia#Todas#Piscina#Sala fitness#Dirigidas#Exterior#Hora inicio#¿Claves de acceso olvidadas?#Solicitud de identificadores de acceso#Teléfono móvil#Correo electrónico#Nif#Pasaporte#Identificador Cliente#Fecha nacimiento#Credenciales de acceso#nuevo identificador#confirmar identificador#nueva clave de acceso#confirmar clave de acceso#Certificado COVID#Certifico bajo mi responsabilidad que el documento que entrego corresponde a mi certificado de vacunación contra la Covid 19 y que este documento es plenamente válido en el momento de su entrega.#Participante 1#Participante 2#Participante 3#Mis pistas#Observaciones#Abonado#Invitado#La instalación se reserva el derecho de modificar la pista reservada. Tendrás que verificar tu pista al llegar al equipamiento, a través del apartado, Mis pistas.#Las condiciones en el tiempo de juego pueden variar en función del número de jugadores y de la disponibilidad de la pista.#Recordar datos de connexión#Olvidar datos de conexión#Por favor, pulse el botón para iniciar la lectura#Reserva de actividades#Check-In activitats#Mis documentos#Documento#Solicitar QR#Nuevo QRc";
                Textes[2] = "All valrinex in your hand#Home#Bookings#Club#Date#Exercise#Shedule#Room#PA#Reserve#Cancel#Cancellations#Missing data#No authorization to make reservations at this club#Receipts#Pay#From date#Until date#Concept#Status#Amount#Language#Book activities#My activities#Receipts#Write to us#NFC access#QR access#Your club#Valrinex Clubs#Connect to Valrinex#Update your details#My card#Club and pool tickets#Configuration#Legal Texts#News#Class information#Service communications#Alerts messages#Authentication required#User#Password#Zentevik#Send#write us, maximum 250 characters#Do you have any comments? A suggestion? Any complaints? If so, you are in the right place. Write to us and we will answer you!#Sail#Save#name#email#mobile#contact tel#address#postal code#phone home#Purchasing Policy#Cookies#Data Protection#Exit#Commercial communications#Book a track#Typology#All#Swimming pool#Fitness room#Directed#Exterior#Start Time#Forgot your password?#Request for access identifiers#Mobile Phone#e-mail#Nif#Passport#Customer ID#Date of birth#Acces credentials#new identifier#confirm ID#new password#confirm password#COVID Certificate#I certify under my responsibility that the document I submit corresponds to my vaccination certificate against Covid 19 and that this document is fully valid at the time of delivery.#Competitor 1#Competitor 2#Competitor 3#My clues#Remarks#Subscriber#Guest#The facility reserves the right to modify the reserved track. You will need to verify your track when you arrive at the facility, through the My Tracks section.#Conditions in game time may vary depending on the number of players and the availability of the court.#Remember credentials#Don't remember credentials#Please press the button to start reading#Book activities#Check-In activities#My documents#Document#Sun request QR#New QR";
                Textes[3] = "Tout valrinex dans votre main#Début#Réservations#Club#Date#Exercice#Programme#Chambre#PD#Reserver#Annuler#Annulations#Données manquantes#Aucune autorisation pour faire des réservations dans ce club#Reçus#Payer#Partir de la date#Jusqu'à la date#Concept#État#Montant#Langue#Réserver des activités#Mes activités#Reçus#Écrivez-nous#Accès NFC#Accès QR#Votre club#Valrinex Clubs#Connectez-vous à Valrinex#Mettez à jour vos coordonnées#Ma carte#Billets club et piscine#Configuration#Textes légaux#Actualités#Informations sur la classe#Communications de service#Messages d'alerte#Authentification requise#Nom d'utilisateur#Mot de passe#Zentevik#Envoyer#écrivez-nous, maximum 250 caractères#Avez-vous des commentaires? Une suggestion? Des plaintes? Si c'est le cas, vous êtes au bon endroit. Écrivez-nous et nous vous répondrons!#Naviguer#Sauver#Nom#e-mail#mobile#contacter tel#adresse#code postal#télép. fixe#Politique d'achat#Cookies#Protection des données#Sortir#Communications commerciales#Réserver une piste#Typologie#Tous#Piscine#Salle de fitness#Dirigé#Extérieur#Heure début#Mot de passe oublié?#Demande d'identifiants d'accès#Téléphone portable#e-mail#Nif#Passeport#N ° de client#Date de naissance#Identifiants d'accès#nouvel identifiant#confirmer le numéro d'identification#nouveau mot de passe#Confirmez le mot de passe#Certificat COVID#Je certifie sous ma responsabilité que le document que je présente correspond à mon certificat de vaccination contre le Covid 19 et que ce document est pleinement valable au moment de la livraison.#Concurrent 1#Concurrent 2#Concurrent 3#Mes pistes#Observations#Abonné#Invité#L'établissement se réserve le droit de modifier la piste réservée. Vous devrez vérifier votre trace à votre arrivée à l'installation, via la section Mes traces.#Les conditions de temps de jeu peuvent varier en fonction du nombre de joueurs et de la disponibilité du terrain.#Mémoriser les données de connexion#Ne se souvient pas des données de connexion#Veuillez appuyer sur le bouton pour commencer à lire#Livre des activités#Check-In activités#Mes documents#Document#Sol demande QR#Nouveau code QR";
                Textes[4] = "Cała valrinex w Twojej dłoni#Początek#Rezerwacje#Klub#Data#Ćwiczenie#Harmonogram#Pokój#DM#Rezerwa#Anulować#Anulowanie#Brakujące dane#Brak upoważnienia do dokonywania rezerwacji w tym klubie#Wpływy kasowe#Płacić#Od daty#Do daty#Pojęcie#Stan: schorzenie#Ilość#Język#Zajęcia książkowe#Moje zajęcia#Wpływy kasowe#Napisz do nas#Dostęp do NFC#Dostęp QR#Twój klub#Klubs Valrinex#Połącz się z Valrinex#Zaktualizuj swoje dane#Moja karta#Bilety do klubu i na basen#Konfiguracja#Teksty prawne#Wiadomości#Informacje klasowe#Komunikacja serwisowa#Komunikaty alarmowe#Wymagane uwierzytelnienie#Nazwa Użytkownika#Hasło#Zentevik#Wysłać#napisz do nas, maksymalnie 250 znaków#Masz jakieś komentarze? Sugestia? Jakieś skargi? Jeśli tak, to dobrze trafiłeś. Napisz do nas, a my odpowiemy!#Żagiel#Zapisać#Nazwa#e-mail#mobilny#kontakt tel#adres#kod pocztowy#telef. domowy#Zasady zakupów#Pliki cookie#Ochrona danych#Wychodzić#Komunikacja handlowa#Zarezerwuj utwór#Typologia#Wszystkie#Basen#Sala fitness#Skierowane#Na zewnątrz#Czas rozpoczęcia#Zapomniałeś hasła?#Prośba o identyfikatory dostępu#Telefon komórkowy#e-mail#Nif#Paszport#Identyfikator klienta#Data urodzenia#Dostęp do danych logowania#nowy identyfikator#potwierdź ID#nowe hasło#potwierdź klawisz#Certyfikat COVID#Oświadczam na moją odpowiedzialność, że dokument, który przedłożę, odpowiada mojej karcie szczepień przeciwko Covid 19 i że dokument ten jest w pełni ważny w momencie dostawy.#Konkurent 1#Konkurent 2#Konkurent 3#Moje wskazówki#Obserwacje#Abonent#Gość#Obiekt zastrzega sobie prawo do modyfikacji zarezerwowanego toru. Będziesz musiał zweryfikować swój ślad po przybyciu do obiektu w sekcji Moje ślady.#Warunki w czasie gry mogą się różnić w zależności od liczby graczy i dostępności kortu.#Zapamiętaj dane połączenia#Nie pamiętam danych połączenia#Proszę nacisnąć przycisk, aby rozpocząć czytanie#Zajęcia książkowe#Czynności związane z zameldowaniem#Moje dokumenty#dokumenty#Żądanie Sol QR#Nowy kod QR";
                Textes[5] = "Vsa valrinex v vaši roki#Začni#Rezervacije#Klub#Datum#Vadba#Razpored#Soba#PM#Rezerva#Prekliči#Odpovedi#Manjkajoči podatki#Brez dovoljenja za rezervacije v tem klubu#Prejemki#Plačati#Od datuma#Do datuma#Koncept#Stanje#Znesek#Jezik#Zajęcia książkowe#Moje zajęcia#Prejemki#Pišite nam#NFC dostop#QR dostop#Vaš klub#Valrinex Clubs#Povežite se z Valrinexom#Posodobite svoje podatke#Moja kartica#Vstopnice za klub in bazen#Konfiguracija#Pravna besedila#Novice#informacije o predavanju#komunikacija o storitvah#sporočila o opozorilih#Potrebna je overitev#Užívateľské meno#Heslo#Zentevik#Pošlji#napišite nam, največ 250 znakov#Imate kakšen komentar? Predlog? Kakšne pritožbe? Če je tako, ste na pravem mestu. Pišite nam in odgovorili vam bomo!#Sail#Shraniti#Ime#E-naslov#Mobilni#Kontaktna tel#Naslov#Poštna številka#Domáci telef.#Pravidlá nákupu#Cookies#Ochrana údajov#dopusti#Komercialne komunikacije#Zarezerwuj utwór#Tipologija#Vse#Bazen#Fitnes soba#Usmerjeno#Zunanjost#Začetni čas#Ste pozabili geslo?#Zahteva za identifikatorje dostopa#Mobilni telefon#E-naslov#Nif#Potni list#Identifikacijska številka stranke#Datum rojstva#Dostopne poverilnice#nov identifikator#potrdite ID#novo geslo#potrditveni ključ#COVID certifikát#Na svoju zodpovednosť potvrdzujem, že doklad, ktorý predložím, zodpovedá môjmu očkovaciemu preukazu proti Covid 19 a že tento doklad je v čase doručenia plne platný.#Tekmovalec 1#Tekmovalec 2#Tekmovalec 3#Moje wskazówki#Opažanja#Naročnik#Gost#Objekt si pridržuje pravico do spremembe rezervirane proge. Ko prispete v objekt, boste morali preveriti svojo pot v razdelku Moje poti.#Pogoji v času igre se lahko razlikujejo glede na število igralcev in razpoložljivost igrišča.#Zapamätajte si údaje o pripojení#Nepamätám si údaje o pripojení#Za začetek branja pritisnite gumb#Knjižne dejavnosti#Aktivnosti prijave#Moje dokumente#dokumente#Sol žiadosť QR#Nové QR";

                // Defaults applied before the switch. A branch that leaves a format unset keeps
                // these values, so "fra" ends with "dd/MM/yyyy" and "fr-FR".
                Config.DateFormat = "dd/MM/yyyy";
                Config.NumberFormat = "es-ES";

                // Set idioma type
                switch (idlang.ToLower())
                {
                    // The code is lowered before matching, so "CAT" and "cat" both select row 0.
                    case "cat": // Catalan
                        Config.curlangidx = 0; //Set current lang to indexed place 0
                        Config.DateFormat = "dd/MM/yyyy";
                        Config.NumberFormat = "es-ES";
                        break;
                    case "fra": // French
                        Config.curlangidx = 3;
                        Config.NumberFormat = "fr-FR";
                        break;
                    case "esp":
                        Config.curlangidx = 1; //Set current lang to indexed place 1
                        Config.DateFormat = "dd/MM/yyyy";
                        Config.NumberFormat = "es-ES";
                        break;
                    case "pol": // Polish
                        Config.curlangidx = 4;
                        Config.DateFormat = "dd.MM.yyyy";
                        Config.NumberFormat = "pl-PL";
                        break;
                    case "slv": // Slovenian
                        Config.curlangidx = 5;
                        Config.DateFormat = "d.M.yyyy";
                        Config.NumberFormat = "sl-SI";
                        break;
                    // Any other code, including an empty string, selects English row 2 with
                    // month-first dates, so an unknown code still gives working lookups.
                    default: // Others English as default
                        Config.curlangidx = 2; //Set current lang to indexed place 2
                        Config.DateFormat = "MM/dd/yyyy";
                        Config.NumberFormat = "en-US";
                        break;
                }
            }
        }
    }
}
