/*
 * Lists the signed-in member's reservations for the active club in a grid and cancels the rows the
 * user ticks. Appearing either prepares the labels through CargarFormulario or shows a login
 * popup, and filling the list before the grid needs that step, since it creates the list. Cargar
 * asks cWSValnoria.Reserves for one '#'- and '&'-delimited string and rebuilds both Actividades
 * and the grid source from it. Ticking a box enables the cancel button, which sends the joined
 * codes to cWSValnoria.Anular and reloads. Server replies and errors are shown as popups whose
 * page fields are cleared when they close.
 */
using DataGridSam;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellario.Clases;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bellario.Messages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnulacionesIOS : ContentPage
    {
        /// <summary>
        /// Row objects whose Checked flag GetSeleccionadas reads; null until CargarFormulario
        /// creates it.
        /// </summary>
        public IList<MisReservasIOS> Actividades { get; private set; }
        /// <summary>
        /// Grid source, rebuilt in step with Actividades on each successful load.
        /// </summary>
        public ObservableCollection<object> DataRows = null;
        private OkPage pageOK = null;
        private ErrorPage pageError = null;
        /// <summary>
        /// Non-null while the login popup is open, so a repeated OnAppearing does not push a second
        /// one.
        /// </summary>
        private LoginPage login = null;

        public AnulacionesIOS()
        {
            InitializeComponent();
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            AnulacionesPageIOS.Title = Config.GetTitleApp(Config.GetLang("misreservas"));
        }

        #region private
        protected override void OnAppearing()
        {
            btnAnular.IsEnabled = false;
            // The grid is emptied on every appearance and filled again only when Cargar runs.
            grdreservas.ItemsSource = null;
            grdreservas.ResolveLayoutChanges();

            if (Config.UserLogged)
            {
                CargarFormulario();
            }
            else
            {
                if (login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    PopupNavigation.Instance.PushAsync(login);
                }
            }
        }

        /// <summary>
        /// Recreates an empty Actividades and applies localized column titles; it never fills the
        /// grid itself.
        /// </summary>
        private void CargarFormulario()
        {
            Actividades = new List<MisReservasIOS>();

            lblClub.Title = Config.GetLang("club");
            lblData.Title = Config.GetLang("fecha");
            lblActividad.Title = Config.GetLang("actividad");
            lblHorario.Title = Config.GetLang("horario");
            btnAnular.Text = Config.GetLang("anular");
            btnAnular.IsEnabled = false;
        }

        /// <summary>
        /// The flag is forwarded unchanged to cWSValnoria.Reserves; the show button passes true and
        /// the reload after a cancellation passes false.
        /// </summary>
        private async void Cargar(bool mostrar9033)
        {
            btnAnular.IsEnabled = false;
            // The loading dialog stays up until this using block ends, including the one-second
            // delay before the call.
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(1000);
                string activities = "";
                grdreservas.ItemsSource = null;
                grdreservas.ResolveLayoutChanges();
                if (cWSValnoria.Reserves(Config.UserActiveClubId, out activities, mostrar9033))
                {
                    // An empty but successful reply leaves the grid cleared and shows nothing.
                    if (activities != "")
                        try
                        {
                            // Each record is separated by '#'; within a record fields are
                            // '&'-separated, with index 0 description, 1 date, 2 club, 4 time slot
                            // and 5 code. Index 3 is not read. Any malformed record throws, leaves
                            // the grid blank and shows the error.
                            string[] acti = activities.Split('#');
                            grdreservas.ItemsSource = null;
                            DataRows = new ObservableCollection<object>();
                            Actividades.Clear();
                            for (int i = 0; i < acti.Length; i++)
                            {
                                Actividades.Add(new MisReservasIOS
                                {
                                    Codigo = acti[i].Split('&')[5].Replace("|", "#"),
                                    Descripcion = acti[i].Split('&')[0],
                                    Fecha = Convert.ToDateTime(acti[i].Split('&')[1]).ToString(Config.DateFormat),
                                    Club = acti[i].Split('&')[2],
                                    Horario = acti[i].Split('&')[4],
                                    Checked = false
                                });

                                DataRows.Add(Actividades[Actividades.Count - 1]);
                            }
                            grdreservas.ItemsSource = DataRows;
                            grdreservas.ResolveLayoutChanges();
                        }
                        catch (Exception ex)
                        {
                            ShowError(ex.Message.ToString());
                        }
                }
                else
                    ShowWsResult();
            }
        }

        /// <summary>
        /// Does nothing when no row is ticked; otherwise it shows the server's reply whatever
        /// Anular returned, then reloads.
        /// </summary>
        private async void btnAnular_Clicked(object sender, EventArgs e)
        {
            try
            {
                string sActis = GetSeleccionadas();
                if (sActis != "")
                {
                    using (UserDialogs.Instance.Loading(""))
                    {
                        await Task.Delay(1000);
                        // Codes are sent as one string joined by '|', built by GetSeleccionadas.
                        if (cWSValnoria.Anular(sActis))
                        {
                        }

                        ShowWsResult();
                        // Cargar is async void, so it runs without being awaited and shows its own
                        // loading dialog.
                        Cargar(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Fires when the login popup finishes registering. Clearing login lets a later appearance
        /// open a fresh popup before the form is prepared.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                // Any exception from removing the popup is swallowed so the state below is always
                // reset.
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch
            {
            }
            login = null;
            CargarFormulario();
        }

        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch
            {
            }
            login = null;
        }
        /// <summary>
        /// Message type 0 shows a neutral notice, 1 an error and 2 a positive notice; any other
        /// value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 1:
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2:
                    ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }
        }
        /// <summary>
        /// Each call replaces pageError, so only the latest error page is removed by
        /// pageError_OnBack.
        /// </summary>
        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError);
        }

        private async void ShowInfo(String str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK);
        }

        void pageError_OnBack(object sender, EventArgs e)
        {
            if (pageError != null)
            {
                PopupNavigation.Instance.RemovePageAsync(pageError, true);
            }
            pageError = null;
        }
        void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }
        /// <summary>
        /// Closes any open notice popups and returns true, which keeps the hardware back button
        /// from leaving this page; the page fields themselves are not cleared here.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageError, true);
                }
            }
            catch
            {
            }
            try
            {
                if (pageOK != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                }
            }
            catch
            {
            }
            return true;
        }
        #endregion private

        /// <summary>
        /// Every tick change recomputes the selection, so the button is enabled only while at least
        /// one row is checked.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            btnAnular.IsEnabled = false;
            if (GetSeleccionadas() != "")
            {
                btnAnular.IsEnabled = true;
            }
        }

        /// <summary>
        /// Joins the codes of checked rows with '|'; ticked codes "A" and "B" give "A|B", and no
        /// ticks give "". If Actividades is null the exception is caught and "" is returned.
        /// </summary>
        string GetSeleccionadas()
        {
            string sActis = "";

            try
            {
                foreach (var act in Actividades)
                {
                    if (act.Checked)
                    {
                        if (sActis != "") sActis += "|";
                        sActis += act.Codigo;
                    }
                }
            }
            catch
            {
            }
            return sActis;
        }

        /// <summary>
        /// The only handler here that starts a load; appearing alone leaves the grid empty.
        /// </summary>
        private void btnShow_Clicked(object sender, EventArgs e)
        {
            Cargar(true);
        }
    }
}
