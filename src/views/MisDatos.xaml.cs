/*
 * A profile page for the signed-in person. On appearing it either loads the person's data from
 * cWSValnoria into the form or opens a LoginPage popup. The save button sends the edited fields
 * back through the same service. The constructor localizes the labels through Config.GetLang and
 * fills a fixed list of six language codes for the lstIdioma picker. The login, error and OK
 * popups are kept in fields so that their OnBack handlers and the hardware back button can remove
 * them, and a successful save that changes the language updates Config.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bellario.Models;
using Bellario.Controls;
using Bellario.Clases;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Bellario.Messages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MisDatos : ContentPage
    {
        /// <summary>
        /// Bound through BindingContext = this. A list position doubles as the picker index, so
        /// Codi values must stay lowercase to match the ToLower comparisons below.
        /// </summary>
        public IList<IdiomasUser> Idioma { get; private set; }

        OkPage pageOK = null;
        ErrorPage pageError = null;
        /// <summary>
        /// Non-null while the login popup is open, so a repeated OnAppearing does not push a second
        /// one.
        /// </summary>
        LoginPage login = null;



        public MisDatos()
        {
            InitializeComponent();
            MisDatosPage.Title = Bellario.Clases.Config.GetTitleApp(Bellario.Clases.Config.GetLang("tusdatos"));
            this.btnSave.Text = Bellario.Clases.Config.GetLang("guardar");
            this.lblfullname.Text = Bellario.Clases.Config.GetLang("nombre");
            this.lbleMail.Text = Bellario.Clases.Config.GetLang("email");
            this.lblmovil.Text = Bellario.Clases.Config.GetLang("mobil");
            this.lblcontactphone.Text = Bellario.Clases.Config.GetLang("contactotelf");
            this.lbladdress.Text = Bellario.Clases.Config.GetLang("direccion");
            this.lblzipcode.Text = Bellario.Clases.Config.GetLang("codpostal");
            
            this.lbllang.Text = Bellario.Clases.Config.GetLang("idioma");
            this.lbldomesticphone.Text = Bellario.Clases.Config.GetLang("telfcasa");
                                        
            Idioma = new List<IdiomasUser>();

            Idioma.Add(new IdiomasUser {Codi = "cat", Descripcio = "Català" });
            Idioma.Add(new IdiomasUser {Codi = "esp", Descripcio = "Español" });
            Idioma.Add(new IdiomasUser {Codi = "eng", Descripcio = "English" });
            Idioma.Add(new IdiomasUser {Codi = "fra", Descripcio = "Français" });
            Idioma.Add(new IdiomasUser {Codi = "pol", Descripcio = "Polskie" });
            Idioma.Add(new IdiomasUser {Codi = "slv", Descripcio = "Slovenščina" });


            // Set after Idioma is filled, so the picker has all six items before the loop below
            // picks the selection.
            BindingContext = this;

            for (int i = 0; i < Idioma.Count; i++)
            {
                // Compares against the lowercased Config.language, so "ESP" selects index 1. A
                // code not in the list leaves the picker unselected.
                if (Idioma[i].Codi == Config.language.ToLower()) { lstIdioma.SelectedIndex = i; }
            }
        }


        protected override void OnAppearing()
        {
            // Starts hidden on every appearance; Cargar shows the name and club labels.
            this.grdPerson.IsVisible = false;
            // A logged-in user sees the data at once; otherwise the form stays hidden until login
            // succeeds.
            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                if (login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login, true);

                }
            }

        }

        private void Cargar()
        {
            this.lblperson.Text = Config.UserName;           
            this.lblactiveclub.Text = Config.UserActiveClub;


            
            // Shows the name and club, and hides the form and save button until the service
            // returns data. If the call fails or returns false, they stay hidden and nothing can be
            // saved.
            this.grdPerson.IsVisible = true;


            this.grdinfo.IsVisible = false;
            this.btnSave.IsVisible = false;

            try
            {
                string mNom;
                string mAddressCode;
                string mZipCode;
                string mTelefonContacte;
                string mEmail;
                string mTelefonMovil;
                string mAddres;
                string mPoblacio;
                string mIdiomaPersona;
                string mTelefonCasa;

                // All ten out values are filled by the call, but only a true result copies them
                // into the form and reveals it.
                if (cWSValnoria.PersonInformationGet(
                    out mNom,
                    out mAddressCode,
                    out mZipCode,
                    out mTelefonContacte,
                    out mEmail,
                    out mTelefonMovil,
                    out mAddres,
                    out mPoblacio,
                    out mIdiomaPersona,
                    out mTelefonCasa))
                    {
                        this.txtfullname.Text = mNom;
                        // The service's address code goes to the hidden txtaddresscode.
                        this.txtaddresscode.Text = mAddressCode;
                        this.txtzipcode.Text = mZipCode;
                        this.txtcity.Text = mPoblacio;
                        this.txtcontactphone.Text = mTelefonContacte;
                        this.txtemail.Text = mEmail;
                        this.txtmovil.Text = mTelefonMovil;
                        this.txtaddress.Text = mAddres;
                        this.txtdomesticphone.Text = mTelefonCasa;

                        // An empty language from the service falls back to the app language, so
                        // the picker still shows a choice for people without a stored language.
                        if (mIdiomaPersona== "") mIdiomaPersona = Config.language;
                        for (int i = 0; i < Idioma.Count; i++)
                        {
                            if (Idioma[i].Codi == mIdiomaPersona.ToLower()) { lstIdioma.SelectedIndex = i; }
                        }

                        this.grdinfo.IsVisible = true;
                        this.btnSave.IsVisible = true;
                        this.btnSave.VerticalOptions = LayoutOptions.Center;
                        this.btnSave.VerticalOptions = LayoutOptions.CenterAndExpand;
                        this.grdinfo.ResolveLayoutChanges();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the service call or in filling the form is shown in an ErrorPage
                // popup instead of crashing the page.
                this.ShowError(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Login succeeded: closes the popup and clears login so a later appearance can open a new
        /// one, then loads the data without waiting for another OnAppearing.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            // RemovePageAsync is not awaited; only exceptions thrown before it returns are
            // swallowed here.
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login); } catch { }
            login = null;
            this.Cargar();
        }

        /// <summary>
        /// Login was cancelled: closes the popup only, so grdPerson stays hidden and no data is
        /// loaded.
        /// </summary>
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login); } catch { }
            login = null;
        }

        private void ShowWsResult()
        {

            // Values 0 and 2 both show an OkPage, differing only in the happy flag, and 1 shows an
            // ErrorPage. Any other value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0: //Info
                    this.ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 1: //Error
                    this.ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2: //Success
                    this.ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }

        }


        /// <summary>
        /// Each call builds a new popup and overwrites pageError, so only the most recent one can
        /// be removed by the back handlers.
        /// </summary>
        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);

            pageError.OnBack += pageError_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError, true);


        }
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        /// <summary>
        /// Clearing the field lets OnBackButtonPressed skip a popup that is already closed.
        /// </summary>
        void pageError_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }

        void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }


        /// <summary>
        /// Returning true consumes the hardware back press, so the page itself never navigates
        /// back. It only closes any open error or OK popup and leaves the fields set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try { if (pageError != null) { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true); } } catch { }
            try { if (pageOK != null) { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true); } } catch { }
            return true;
        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // lngact is the current app language and lngsel the picker's code. With no
                // selection, lngsel becomes lngact, so the language is unchanged.
                string lngact = Config.getcurrentlanguage();
                string lngsel = "";
                if (lstIdioma.SelectedIndex != -1)
                {
                    lngsel = Idioma[lstIdioma.SelectedIndex].Codi;
                }
                if (lngsel == "") lngsel = lngact;

                // txtIBAN is sent as the last argument, but Cargar never fills it, so it holds
                // only what the user typed.
                if (cWSValnoria.PersonInformationUpdate(
                txtfullname.Text,
                    txtaddresscode.Text,
                    txtzipcode.Text,
                    txtcontactphone.Text,
                    txtemail.Text,
                    txtmovil.Text,
                    txtaddress.Text,
                    txtcity.Text,
                    lngsel,
                    txtdomesticphone.Text,
                    txtIBAN.Text))
                {
                    // Case-insensitive: with a current "ESP" and a selected "esp", nothing
                    // changes; selecting "eng" stores it as UserLangCode and switches the app
                    // language.
                    if (lngact.ToLower() != lngsel.ToLower())
                    {
                        Config.UserLangCode = lngsel;
                        Config.SetLanguage(lngsel, true);
                    }
                }

                // Runs whether the update returned true or false, so the service's own message is
                // shown in either case.
                this.ShowWsResult();

            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message.ToString());
            }

        }

        /// <summary>
        /// The read-only city field is overwritten only when the lookup succeeds. Any exception is
        /// ignored and the previous city is kept.
        /// </summary>
        private void txtzipcode_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                String mPoblacioNom;
                if ( cWSValnoria.GetZipCode(txtzipcode.Text, out mPoblacioNom))
                {
                    txtcity.Text = mPoblacioNom;
                }
            }
            catch { };
        }
    }
}
