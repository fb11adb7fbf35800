/*
 * A settings page that loads six "T"/"F" preference flags from Config, lets switches change local
 * copies of them, and sends five of them to cWSValnoria.Appgrants when Save is tapped. Only when
 * that call returns true are all six copies written back to Config. After each save attempt, the
 * message type the service left behind picks a neutral, happy or error popup, pushed through
 * PopupNavigation. The pageOK and pageError fields keep a reference to the shown popup so that its
 * OnBack handler or the hardware back button can remove it.
 */
using System;

using Bellario.Clases;
using Bellario.Messages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

using Plugin.InputKit;
using Rg.Plugins.Popup.Services;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Configura : ContentPage
    {
        OkPage pageOK = null;
        ErrorPage pageError = null;

        /// <summary>
        /// Working copies of the preferences. They always hold "T" or "F" after the constructor,
        /// and they reach Config only when a save succeeds.
        /// </summary>
        string bNovetats = "F";
        string bInformacioClases = "F";
        string bComunicacions = "F";
        string bComercial = "F";
        string bAlertas = "F";
        string bAlertasReserva = "F";

        public Configura()
        {
            InitializeComponent();

            ConfiguraPage.Title = Config.GetTitleApp(Config.GetLang("config"));
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub; 
            if (Config.UserLogged) grdPerson.IsVisible = true;

            lblnovedades.Text = Config.GetLang("novetats");
            lblinfo.Text = Config.GetLang("infoclases");
            lblcomercial.Text = Config.GetLang("comercial");
            lblAlert.Text = Config.GetLang("alertes");
            lblAlertReserva.Text = Config.GetLang("alertesreserva");
            btnSave.Text = Config.GetLang("guardar");

            bNovetats = Config.Novetats;
            bInformacioClases = Config.InformacioClases;
            bComunicacions= Config.Comunicacions;
            bComercial = Config.Comercial;
            bAlertas= Config.Alertas;
            bAlertasReserva= Config.AlertasReserva;
            // Empty stored values become "F", so later code only has to compare against "T".
            if (bNovetats == "") bNovetats = "F";
            if (bInformacioClases == "") bInformacioClases = "F";
            if (bComunicacions == "") bComunicacions = "F";
            if (bComercial == "") bComercial = "F";
            if (bAlertas == "") bAlertas = "F";
            if (bAlertasReserva == "") bAlertasReserva = "F";

            // Only "T" turns a switch on. Setting IsToggled raises the switch's Toggled event,
            // whose handler writes the same "T" back, so the flags are unchanged.
            if (bNovetats == "T") swNovedades.IsToggled = true;
            if (bInformacioClases == "T") swInfo.IsToggled = true;
            if (bComercial == "T") swComercial.IsToggled = true;
            if (bAlertas == "T") swAlerts.IsToggled = true;
            if (bAlertasReserva == "T") swAlertsReserva.IsToggled = true;
        }

        /// <summary>
        /// Each Toggled handler resets its flag to "F" and then sets it to "T" when the switch is
        /// on.
        /// </summary>
        private void swAlerts_Toggled(object sender, ToggledEventArgs e)
        {
            bAlertas = "F";
            if (e.Value) bAlertas = "T";
        }
        private void swAlertsReserva_Toggled(object sender, ToggledEventArgs e)
        {
            bAlertasReserva = "F";
            if (e.Value) bAlertasReserva = "T";
        }
        private void swComunica_Toggled(object sender, ToggledEventArgs e)
        {
            bComunicacions = "F";
            if (e.Value) bComunicacions = "T";
        }
        private void swInfo_Toggled(object sender, ToggledEventArgs e)
        {
            bInformacioClases = "F";
            if (e.Value) bInformacioClases = "T";
        }
        private void swNovedades_Toggled(object sender, ToggledEventArgs e)
        {
            bNovetats = "F";
            if (e.Value) bNovetats = "T";
        }
        private void swComercial_Toggled(object sender, ToggledEventArgs e)
        {
            bComercial = "F";
            if (e.Value) bComercial = "T";
        }
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The bool result gates the commit. On false, Config keeps its old values but the
                // fields keep the user's choices, so tapping Save again retries with them.
                if (cWSValnoria.Appgrants(
                            bNovetats,
                            bInformacioClases,
                            bComercial,
                            bAlertas,
                            bAlertasReserva))
                {
                    Config.Novetats = bNovetats;
                    Config.InformacioClases = bInformacioClases;
                    Config.Comunicacions = bComunicacions;
                    Config.Comercial = bComercial;
                    Config.Alertas = bAlertas;
                    Config.AlertasReserva = bAlertasReserva;
                }

                // Runs whether or not the commit happened, showing whatever message the web
                // service call stored in its static members.
                ShowWsResult();
            }
            catch (Exception ex)
            {
                // An exception skips both the commit and ShowWsResult, so only the exception text
                // is shown.
                ShowError(ex.Message.ToString());
            }
        }

        private void ShowWsResult()
        {
            // 0 gives a neutral info popup, 1 an error popup and 2 a happy info popup. Any other
            // value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:// WsInfo.informativeOnly:
                    ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 1:// WsInfo.errorOnly:
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2:// WsInfo.happyInfo:
                    ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }
        }

        private async void ShowError(string str)
        {
            // The field is set before the push so OnBack and OnBackButtonPressed can find this
            // popup. Opening another error popup replaces the reference.
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError);
        }
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            // The removal is not awaited; the field is cleared at once so the back-button handler
            // skips it.
            PopupNavigation.Instance.RemovePageAsync(pageError);
            pageError = null;
        }
        private void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK);
            pageOK = null;
        }
        /// <summary>
        /// Returning true consumes the press, so the page never closes. Any open popup is removed
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed() //Block back button functinality
        {
            try
            {
                if (pageError != null) { PopupNavigation.Instance.RemovePageAsync(pageError); }
            }
            catch { }
            try
            {
                if (pageOK != null) { PopupNavigation.Instance.RemovePageAsync(pageOK); }
            }
            catch { }

            return true;
        }
    }
}
