/*
 * Shows the signed-in user's bookings for the active club and cancels the ones the user ticks.
 * OnAppearing either sets up the labels through CargarFormulario or, when nobody is logged in,
 * opens a login popup whose events close it again. Cargar asks cWSValnoria.Reserves for the
 * bookings, parses the text reply into MisReservas rows and binds them to the grid. The checkboxes
 * and the cancel button both read the Checked flags through GetSeleccionadas. After
 * cWSValnoria.Anular, the service's message is shown and the list is reloaded.
 */
using Acr.UserDialogs;
using Bellario.Clases;
using Bellario.Controls;
using Bellario.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Anulaciones : ContentPage
    {
        /// <summary>
        /// Rows from the last Cargar call. CargarFormulario creates this list empty and must run
        /// first, because Cargar only clears it.
        /// </summary>
        public IList<MisReservas> Actividades { get; private set; }

        /// <summary>
        /// Holds the same MisReservas objects as Actividades, in the same order, and is what the
        /// grid displays.
        /// </summary>
        public ObservableCollection<object> DataRows = null;

       
        /// <summary>
        /// The open message popup, or null; OnBackButtonPressed and the OnBack handlers remove it
        /// through these fields.
        /// </summary>
        private Messages.OkPage pageOK = null;
        private Messages.ErrorPage pageError = null;

        /// <summary>
        /// Set while a login popup opened by OnAppearing is pending, so coming back to the page
        /// does not push a second one.
        /// </summary>
        private LoginPage login = null;

        public Anulaciones()
        {
            InitializeComponent();

            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;

            this.Title = Config.GetTitleApp(Config.GetLang("misreservas"));

        }



        /// <summary>
        /// Each time the page shows, the grid is emptied and cancelling is disabled; bookings
        /// appear only after btnShow is pressed.
        /// </summary>
        protected override void OnAppearing()
        {
            btnAnular.IsEnabled = false;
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

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login);
                }
            }

        }

        /// <summary>
        /// Resets texts and state only and loads no bookings; the new empty list drops any earlier
        /// rows and checks.
        /// </summary>
        private void CargarFormulario()
        {
            Actividades = new List<MisReservas>();

            lblClub.Title = Config.GetLang("club");
            lblData.Title = Config.GetLang("fecha");
            lblActividad.Title = Config.GetLang("actividad");
            lblHorario.Title = Config.GetLang("horario");

            btnAnular.Text = Config.GetLang("anular");
            btnAnular.IsEnabled = false;
        }

        /// <summary>
        /// mostrar9033 goes unchanged to cWSValnoria.Reserves: true from the show button, false for
        /// the reload after a cancellation.
        /// </summary>
        private async void Cargar(bool mostrar9033)
        {
            btnAnular.IsEnabled = false;

            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                // Keeps the loading indicator up for one second before the service call, which
                // returns its reply through an out parameter and is not awaited.
                await Task.Delay(1000);

                string activities = "";
                grdreservas.ItemsSource = null;
                grdreservas.ResolveLayoutChanges();

                // On failure the service's own message is shown and the grid stays empty.
                if (!cWSValnoria.Reserves(Config.UserActiveClubId, out activities, mostrar9033))
                {
                    ShowWsResult();
                }
                else
                {
                    // An empty reply means no bookings: the grid was already cleared above, so
                    // nothing is listed and no message appears.
                    if (activities != "")
                    {
                        try
                        {

                            // The service returns one booking per '#'-separated record, each with
                            // '&'-separated fields: 0 description, 1 date, 2 centre, 4 time slot,
                            // 5 code; field 3 is not read here. A record with fewer than six
                            // fields or an unparsable date throws and the catch below leaves the
                            // grid empty and shows the error.
                            string[] acti = activities.Split('#');
                            
                            grdreservas.ItemsSource = null;
                            DataRows = new ObservableCollection<object>();
                            Actividades.Clear();

                            for (int i = 0; i < acti.Length; i++)
                            {
                                // Any '|' in the code becomes '#', so no stored code contains '|',
                                // the separator GetSeleccionadas puts between codes.
                                Actividades.Add(new MisReservas()
                                {
                                    Codigo = acti[i].Split('&')[5].Replace("|", "#"),
                                    Descripcion = acti[i].Split('&')[0],
                                    Fecha = Convert.ToDateTime(acti[i].Split('&')[1]).ToString(Config.DateFormat),
                                    Club = acti[i].Split('&')[2],
                                    Horario = acti[i].Split('&')[4],
                                    Checked = false
                                });
                                // Both collections share each object, so a change to a row's
                                // Checked is seen through either one.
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
                }


            }
        }

        /// <summary>
        /// Sends every checked code in one call, and does nothing when none is checked. Whatever
        /// Anular returns, ShowWsResult shows the message the service left, then Cargar(false)
        /// reloads, which clears all checks and disables the button again.
        /// </summary>
        private async void btnAnular_Clicked(object sender, EventArgs e)
        {
            try
            {
                string sActis = GetSeleccionadas();

                if (sActis != "")
                {
                    using (UserDialogs.Instance.Loading("", null, null, true))
                    {
                        await Task.Delay(1000);

                        if (cWSValnoria.Anular(sActis))
                        {
                        }

                        ShowWsResult();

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
        /// After a login the popup is removed and login is reset so a later OnAppearing can open
        /// another. The form is then set up, but bookings still load only through btnShow.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            login = null;

            CargarFormulario();
        }

        /// <summary>
        /// Closing the login without signing in only removes the popup; CargarFormulario is not
        /// run.
        /// </summary>
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            login = null;
        }



        /// <summary>
        /// Maps the service's last message type to a popup: 0 plain info, 1 error, 2 info with
        /// happy set; any other value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    ShowInfo(cWSValnoria.wsReturnedMessage);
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
        /// The popup is kept in pageError so its OnBack handler or the back button can remove it; a
        /// second call overwrites the field, so only the latest popup is tracked.
        /// </summary>
        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError, true);
        }

        private async void ShowInfo(string str, bool happy = false)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            if (pageError != null)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
            }
            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }

        /// <summary>
        /// Closes any tracked message popup, swallowing removal errors.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            try
            {
                if (pageError != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
                }
            }
            catch { }

            try
            {
                if (pageOK != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                }
            }
            catch { }


            // Returning true marks the back press as handled, so the back button never pops the
            // page itself.
            return true;
        }


        /// <summary>
        /// Joins the Codigo of every checked row with '|', in list order: if rows A, B and C exist
        /// and A and C are checked, the result is "A|C". An empty string means nothing is checked,
        /// and any exception also yields an empty string, which callers treat as no selection.
        /// </summary>
        private string GetSeleccionadas()
        {
            string resultado = "";

            try
            {
                string act = "";

                for (int i = 0; i < Actividades.Count; i++)
                {
                    if (Actividades[i].Checked)
                    {
                        if (act != "")
                        {
                            act += "|";
                        }
                        act += Actividades[i].Codigo;
                    }
                }

                resultado = act;
            }
            catch { }

            return resultado;
        }

        #region Events

         
        private void btnShow_Clicked(object sender, EventArgs e)
        {
           Cargar(true);
        }


        /// <summary>
        /// Recomputes from all rows, not from this event's value, so the button is enabled exactly
        /// while at least one row is checked.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            btnAnular.IsEnabled = false;

            if (GetSeleccionadas() != "")
            {
                btnAnular.IsEnabled = true;
            }


        }

        #endregion Events

    }
}
