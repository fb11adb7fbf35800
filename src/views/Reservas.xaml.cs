/*
 * Lets a logged-in user pick a centre, a date and a room type, list that day's activities from
 * cWSValnoria and book the ones they tick. OnAppearing either opens a login popup or calls Cargar,
 * which fills the centre picker from the delimited Config.Centres string. btnShow_Clicked parses
 * the ListReservas string into Actividades and binds it to grdreservas, lstTipus filters those
 * rows through VisibleActivities, and each checkbox change keeps ItemsSelecteds in step by
 * IdReserva. btnReservar_Clicked joins the selected ids and calls Reservar. Ocultar resets the
 * shared lists and controls whenever the centre or date changes, while the bOcult flag stops the
 * room-type handler from reacting to that reset.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Interfaces.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Contracts;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Xamarin.Essentials;

using Bellario.Clases;
using DataGridSam;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Bellario.Controls;
using Acr.UserDialogs;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reservas : ContentPage
    {
        /// <summary>
        /// Built from Config.Centres in Cargar; the picker reads it through the BindingContext set
        /// there.
        /// </summary>
        public IList<Centre> Centres { get; private set; }
        /// <summary>
        /// Every activity parsed from the last ListReservas reply; a row's position in this list is
        /// its Id and the index that CheckBox_CheckedChanged uses.
        /// </summary>
        public IList<Actividad> Actividades { get; private set; }
        /// <summary>
        /// Choices for lstTipus, built once in the constructor; each Codi is compared with
        /// Actividad.Grup in VisibleActivities.
        /// </summary>
        public IList<TipologiaSala> TipusSala { get; private set; }

        /// <summary>
        /// Only the rows currently bound to grdreservas, which may be a filtered subset of
        /// Actividades.
        /// </summary>
        public ObservableCollection<object> DataRows = null;
        /// <summary>
        /// Reservation ids the user has ticked, with no duplicates; this survives room-type
        /// filtering but is cleared by Ocultar.
        /// </summary>
        public IList<ActivitatsSeleccionades> ItemsSelecteds = null;
        /// <summary>
        /// The open message popups are kept so the back handlers can remove them; each new message
        /// replaces the reference.
        /// </summary>
        Messages.OkPage pageOK = null;
        Messages.ErrorPage pageError = null;

        /// <summary>
        /// Non-null while the login popup is open, so repeated OnAppearing calls don't push a
        /// second one.
        /// </summary>
        LoginPage login = null;
        /// <summary>
        /// Set only while Ocultar runs, so the lstTipus reset it performs is ignored by the change
        /// handler.
        /// </summary>
        bool bOcult = false;

        public Reservas()
        {
            InitializeComponent();
            lblSalaList.Text = Config.GetLang("sala");
            TipusSala = new List<TipologiaSala>();
            // An empty Codi means no filter: VisibleActivities shows every row for "", and Ocultar
            // selects this entry by setting index 0.
            TipusSala.Add(new TipologiaSala() { Codi = "", Descripcio = Config.GetLang("reservall") });
            TipusSala.Add(new TipologiaSala() { Codi = "P", Descripcio = Config.GetLang("revervpis") });
            TipusSala.Add(new TipologiaSala() { Codi = "F", Descripcio = Config.GetLang("revervsal") });
            TipusSala.Add(new TipologiaSala() { Codi = "C", Descripcio = Config.GetLang("reservdir") });
            TipusSala.Add(new TipologiaSala() { Codi = "O", Descripcio = Config.GetLang("reservout") });

            ReservasPage.Title = Config.GetTitleApp(Config.GetLang("reservaacti"));
        }

        #region "Event Page"
        
        /// <summary>
        /// Runs each time the page is shown, so a logged-in user gets freshly rebuilt lists; the
        /// group stays hidden until Cargar runs.
        /// </summary>
        protected override void OnAppearing()
        {
            gruporeservas.IsVisible = false;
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
                    PopupNavigation.Instance.PushAsync(login, true);
                }
            }
        }
        
        private void Cargar()
        {
            Centres = new List<Centre>();
            Actividades = new List<Actividad>();
            ItemsSelecteds = new List<ActivitatsSeleccionades>();
            lblInfoCentre.Text = "";
            gruporeservas.IsVisible = true;
            // An empty Config.Centres triggers one call to cWSValnoria.ActiveClubsGet(); the second
            // check then reads Config.Centres again, so the picker is filled in the same pass if
            // that call stored the list there.
            if (Config.Centres == "")
            {
                cWSValnoria.ActiveClubsGet();
            }
           
            if (Config.Centres != "")
            {
                string[] lstClubs;
                // Entries are separated by '»', and each entry needs at least three '«' fields:
                // code, description and info text. For example "A«Centre A«info»B«Centre B«x"
                // gives two centres.
                lstClubs = Config.Centres.Split('»');
                int idxSel = -1;
                for (int i = 0; i < lstClubs.Length; i++)
                {
                    string codi = lstClubs[i].Split('«')[0];
                    string desc = lstClubs[i].Split('«')[1];
                    string info = lstClubs[i].Split('«')[2];
                    // If no code matches the stored centre, idxSel stays -1, the picker is left
                    // with no selection and lblInfoCentre keeps its empty text.
                    if (codi == Config.CentroSeleccionado)
                    {
                        idxSel = i;
                        lblInfoCentre.Text = info;
                    }
                    Centres.Add(new Centre { Codi = codi, Descripcio = desc, InfoHTML = info });
                }
                // Set after Centres is filled because the List raises no change events, so items
                // added later would not reach the picker; when Config.Centres is still empty, no
                // BindingContext is set.
                BindingContext = this;
                // Changing the index raises lstCentres_SelectedIndexChanged, which calls Ocultar
                // and writes the chosen code back to Config.CentroSeleccionado.
                lstCentres.SelectedIndex = idxSel;
            }
            txtDate.Format = Config.DateFormat;
            lblcentro.Text = Config.GetLang("club");
            lblfecha.Text = Config.GetLang("fecha");
            lblActividad.Title = Config.GetLang("actividad");
            lblHorario.Title = Config.GetLang("horariodur");
            lblSala.Title = Config.GetLang("sala");
            lblDisponibles.Title = Config.GetLang("disponibles");
            btnReservar.Text = Config.GetLang("reservar");
            // Hides the grid and the info label even though its text was just set; the label only
            // becomes visible again when a listing returns a warning.
            Ocultar();
        }

        /// <summary>
        /// Called once login succeeds: the popup is closed and forgotten so a later logged-out
        /// visit can push a new one, then the page loads.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
            Cargar();
        }

        /// <summary>
        /// Leaves the page with gruporeservas hidden; nothing loads until the next OnAppearing
        /// finds a logged-in user.
        /// </summary>
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
        }

        /// <summary>
        /// Maps the service's message type to a popup: 0 is a neutral info, 1 an error, 2 a happy
        /// info; any other value shows nothing.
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

        private async void ShowError(string str)
        {
            pageError = new Messages.ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }

        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new Messages.OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it only closes open message popups
        /// and never leaves the page.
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
            catch { }
            try
            {
                if (pageOK != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                }
            }
            catch { }
            return true;
        }
        #endregion

        /// <summary>
        /// With no selection (index -1), reading Codi throws and is swallowed, so
        /// Config.CentroSeleccionado keeps its previous value.
        /// </summary>
        private void lstCentres_SelectedIndexChanged(object sender, EventArgs e)
        {
            Ocultar();
            try
            {
                Centre CentroSel = (Centre)lstCentres.SelectedItem;
                Config.CentroSeleccionado = CentroSel.Codi;
                grdreservas.ResolveLayoutChanges();
            }
            catch { }
        }

        /// <summary>
        /// Any property change on the date picker, not only Date, clears the listed activities and
        /// selections.
        /// </summary>
        private void txtDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Ocultar();
        }

        /// <summary>
        /// Clears results in place rather than replacing the lists; the null checks cover calls
        /// made before Cargar first creates them.
        /// </summary>
        private void Ocultar()
        {
            bOcult = true;
            grdtipussala.IsVisible = false;
            lstTipus.SelectedIndex = 0;
            grdreservas.ItemsSource = null;
            btnReservar.IsEnabled = false;
            lblInfoCentre.IsVisible = false;
            if (Actividades != null)
            {
                Actividades.Clear();
            }
            if (ItemsSelecteds != null)
            {
                ItemsSelecteds.Clear();
            }
            grdreservas.ResolveLayoutChanges();
            bOcult = false;
        }

        /// <summary>
        /// Reacts only to user changes; the reset done inside Ocultar is skipped through bOcult.
        /// </summary>
        private void lstTipus_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!bOcult)
            {
                try
                {
                    TipologiaSala salaSel = (TipologiaSala)lstTipus.SelectedItem;
                    VisibleActivities(salaSel.Codi);
                }
                catch { }
            }
        }

        private async void btnShow_Clicked(object sender, EventArgs e)
        {
            try
            {
                var centro = Config.CentroSeleccionado;
                // Always sent in yyyy-MM-dd form, whatever Config.DateFormat shows to the user.
                var sdate = txtDate.Date.ToString("yyyy-MM-dd");
                var spermite = "S";
                // Clears the previous rows and selections before the request, so a failed listing
                // leaves an empty grid.
                Ocultar();
                if ((centro != "") && (sdate != "") && (sdate != null) && (spermite == "S"))
                {
                    using (var userDialogs = UserDialogs.Instance.Loading(string.Empty, null, null, true, MaskType.Black))
                    {
                        // The delay lets the loading overlay render before ListReservas, which is
                        // called synchronously here and blocks this thread until it returns.
                        await Task.Delay(1000);
                        string activities = "";
                        string infodate = "";
                        string warningmsg = "";
                        if (!cWSValnoria.ListReservas(centro, sdate, out activities, out infodate, out warningmsg))
                        {
                            ShowWsResult();
                        }
                        else
                        {
                            // The warning is shown even when no activities come back.
                            if (warningmsg != "")
                            {
                                lblInfoCentre.Text = warningmsg;
                                lblInfoCentre.IsVisible = true;
                            }
                            if (activities != "")
                            {
                                using (var userDialogs2 = UserDialogs.Instance.Loading(string.Empty, null, null, true, MaskType.Black))
                                {
                                    await Task.Delay(1000);
                                    try
                                    {
                                        // Rows are split by '|' and fields by '&': 0 code, 1
                                        // description, 2 schedule, 3 room, 4 free places as an
                                        // integer, 5 reservation id, 6 room-type group, 7
                                        // waiting-list flag as "True"/"False". A row that fails to
                                        // parse jumps to the empty catch, leaving the grid
                                        // unbound.
                                        string[] acti = activities.Split('|');
                                        grdreservas.ItemsSource = null;
                                        DataRows = new ObservableCollection<object>();
                                        Actividades.Clear();
                                        for (int i = 0; i < acti.Length; i++)
                                        {
                                            bool oenabled = true;
                                            int numplalli = Convert.ToInt32(acti[i].Split('&')[4]);
                                            if (numplalli <= 0) 
                                            {
                                                oenabled = false;
                                            }
                                            Actividades.Add(new Actividad
                                            {
                                                Codigo = acti[i].Split('&')[0],
                                                Descripcion = acti[i].Split('&')[1],
                                                Horario = acti[i].Split('&')[2],
                                                Sala = acti[i].Split('&')[3],
                                                Disponibles = acti[i].Split('&')[4],
                                                Enabled = oenabled,
                                                Checked = false,
                                                Id = i,
                                                IdReserva = acti[i].Split('&')[5],
                                                Grup = acti[i].Split('&')[6],
                                                LlistaEspera = Convert.ToBoolean(acti[i].Split('&')[7])
                                            });
                                            // Free places decide whether a row can be ticked: 3
                                            // stays enabled; 0 is disabled, then re-enabled only
                                            // if the waiting list is open; -1 is shown as "0" and
                                            // stays disabled even with a waiting list.
                                            if (Actividades[Actividades.Count - 1].Disponibles == "-1") Actividades[Actividades.Count - 1].Disponibles = "0";
                                            if ((Actividades[Actividades.Count - 1].Enabled == false) && (numplalli != -1))
                                            {
                                                Actividades[Actividades.Count - 1].Enabled = Actividades[Actividades.Count - 1].LlistaEspera;
                                            }
                                            DataRows.Add(Actividades[Actividades.Count - 1]);
                                        }
                                        // The grid is bound to all rows because lstTipus was just
                                        // reset to the unfiltered entry by Ocultar.
                                        grdreservas.ItemsSource = DataRows;
                                        btnReservar.IsEnabled = false;
                                        grdreservas.ResolveLayoutChanges();
                                        // The room-type filter is offered only after a listing has
                                        // been parsed.
                                        grdtipussala.IsVisible = true;
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if ((centro != "") && (sdate != "") && (sdate != null) && (spermite != "S"))
                    {
                        ShowError(Config.GetLang("noautorizadoreservas"));
                    }
                    else
                    {
                        ShowError(Config.GetLang("faltandatos"));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Parses the checkbox ClassId as an index into Actividades, then adds or removes that
        /// row's IdReserva; the book button is enabled only while at least one id is selected.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            int Idrow = Convert.ToInt32(chk.ClassId.ToString());
            if (e.Value)
            {
                bool bExist = false;
                for (int i = 0; i < ItemsSelecteds.Count; i++)
                {
                    if (ItemsSelecteds[i].IdReserva == Actividades[Idrow].IdReserva)
                    {
                        bExist = true;
                        // Setting i to Count ends the search at the first match.
                        i = ItemsSelecteds.Count;
                    }
                }
                if (!bExist)
                {
                    ItemsSelecteds.Add(new ActivitatsSeleccionades { IdReserva = Actividades[Idrow].IdReserva });
                }
            }
            else
            {
                // Walks backwards so removing an item doesn't shift the next one past the loop
                // index.
                for (int i = ItemsSelecteds.Count - 1; i >= 0; i--)
                {
                    if (ItemsSelecteds[i].IdReserva == Actividades[Idrow].IdReserva)
                    {
                        ItemsSelecteds.Remove(ItemsSelecteds[i]);
                    }
                }
            }
            btnReservar.IsEnabled = false;
            if (GetSeleccionadas() != "")
            {
                btnReservar.IsEnabled = true;
            }
        }

        private async void btnReservar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The id string is built before Ocultar clears ItemsSelecteds; after booking, the
                // user must list activities again.
                var sActis = GetSeleccionadas();
                if (sActis != "")
                {
                    Ocultar();
                    using (var userDialogs = UserDialogs.Instance.Loading(string.Empty, null, null, true, MaskType.Black))
                    {
                        await Task.Delay(1000);
                        var sdate = txtDate.Date.ToString("yyyy-MM-dd");
                        if (!cWSValnoria.Reservar(Config.CentroSeleccionado, sdate, sActis))
                        {
                        }
                        // Runs whether Reservar returned true or false, because the popup type
                        // comes from the message type the service stored.
                        ShowWsResult();
                    }
                }


            }
            catch (Exception ex)
            {
                ShowError(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Joins the selected ids with '|' after turning each '@' into '#'; for example, ids "12@3"
        /// and "15" give "12#3|15". An empty list, or an exception while joining, yields "".
        /// </summary>
        private string GetSeleccionadas()
        {
            string resultado = "";
            try
            {
                string sActis = "";

                for (int i = 0; i < ItemsSelecteds.Count; i++)
                {
                    if (sActis != "")
                    {
                        sActis = sActis + "|";
                    }
                    sActis = sActis + ItemsSelecteds[i].IdReserva.Replace('@', '#');
                }
                resultado = sActis;
            }
            catch { }
            return resultado;
        }

        /// <summary>
        /// Rebuilds DataRows with the rows whose Grup equals tipus, or all rows when tipus is "".
        /// Rows already marked Checked are first added to ItemsSelecteds, and shown rows whose id
        /// is selected are then marked Checked, so ticks on rows hidden by the filter are kept.
        /// </summary>
        private async void VisibleActivities(string tipus)
        {
            if (!bOcult)
            {
                grdreservas.ItemsSource = null;
                DataRows = new ObservableCollection<object>();
                using (var userDialogs = UserDialogs.Instance.Loading(string.Empty, null, null, true, MaskType.Black))
                {
                    await Task.Delay(1000);
                    for (int i = 0; i < Actividades.Count; i++)
                    {
                        if (Actividades[i].Checked)
                        {
                            bool exist = false;
                            for (int z = 0; z < ItemsSelecteds.Count; z++)
                            {
                                if (ItemsSelecteds[z].IdReserva == Actividades[i].IdReserva)
                                {
                                    exist = true;
                                    z = ItemsSelecteds.Count;
                                }
                            }
                            if (!exist)
                            {
                                ItemsSelecteds.Add(new ActivitatsSeleccionades { IdReserva = Actividades[i].IdReserva });
                            }
                        }
                        // The same Actividad objects are reused, so Checked set here persists when
                        // the filter changes again.
                        if ((Actividades[i].Grup == tipus) || (tipus == ""))
                        {
                            for (int z = 0; z < ItemsSelecteds.Count; z++)
                            {
                                if (ItemsSelecteds[z].IdReserva == Actividades[i].IdReserva)
                                {
                                    Actividades[i].Checked = true;
                                    z = ItemsSelecteds.Count;
                                }
                            }
                            DataRows.Add(Actividades[i]);
                        }
                    }
                    grdreservas.ItemsSource = DataRows;
                    grdreservas.ResolveLayoutChanges();
                }
            }
        }
    }
}
