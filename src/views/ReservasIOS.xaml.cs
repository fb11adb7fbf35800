/*
 * Runs an activity booking page. When the user is logged in, it lists the centres from Config,
 * fetches the bookable activities for the chosen centre and date through cWSValnoria, lets the
 * user tick activities and sends their reservation ids in one call. When the user is not logged
 * in, it shows a login popup instead. Actividades holds the fetched rows and ItemsSelecteds holds
 * the ticked reservation ids; DataRows is the filtered view bound to the grid. Cargar must run
 * before any handler uses these lists, because it creates them. Ocultar is called on every change
 * of centre or date, and before each fetch or booking, so stale rows and selections never carry
 * over.
 */
using Acr.UserDialogs;
using Bellario.Clases;
using Bellario.Messages;
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservasIOS : ContentPage
    {
        /// <summary>
        /// Cargar rebuilds these lists, so once the page is bound they are read through the page
        /// itself as binding context.
        /// </summary>
        public IList<CentreIOS> Centres { get; private set; }
        public IList<ActividadIOS> Actividades { get; private set; }
        public IList<TipologiaSalaIOS> TipusSala { get; private set; }
        /// <summary>
        /// The rows currently shown in grdreservas; it is rebuilt from Actividades each time the
        /// list is loaded or filtered.
        /// </summary>
        public ObservableCollection<object> DataRows = null;
        /// <summary>
        /// Holds one entry per ticked reservation id, kept free of duplicates by the lookups in
        /// CheckBox_CheckedChanged and VisibleActivities.
        /// </summary>
        public IList<ActivitatsSeleccionadesIOS> ItemsSelecteds = null;


        /// <summary>
        /// The open popups are kept so their back handlers and OnBackButtonPressed can remove them.
        /// </summary>
        OkPage pageOK = null;
        ErrorPage pageError = null;
        LoginPage login = null;

        /// <summary>
        /// Set by Ocultar so that lstTipus_SelectedIndexChanged ignores the selection change
        /// Ocultar itself causes when it resets lstTipus to index 0.
        /// </summary>
        bool bOcult = false;

        public ReservasIOS()
        {
            InitializeComponent();
            lblSalaList.Text = Config.GetLang("sala");

            TipusSala = new List<TipologiaSalaIOS>();
            // The empty code means "all": VisibleActivities shows every activity when the chosen
            // code is "". The other codes are compared with each activity's Grup field.
            TipusSala.Add(new TipologiaSalaIOS() { Codi = "", Descripcio = Config.GetLang("reservall") });
            TipusSala.Add(new TipologiaSalaIOS() { Codi = "P", Descripcio = Config.GetLang("revervpis") });
            TipusSala.Add(new TipologiaSalaIOS() { Codi = "F", Descripcio = Config.GetLang("revervsal") });
            TipusSala.Add(new TipologiaSalaIOS() { Codi = "C", Descripcio = Config.GetLang("reservdir") });
            TipusSala.Add(new TipologiaSalaIOS() { Codi = "O", Descripcio = Config.GetLang("reservout") });

            ReservasPageIOS.Title = Config.GetTitleApp(Config.GetLang("reservaacti"));
        }

        protected override void OnAppearing()
        {

            // Reruns every time the page appears, so a logged-in user always gets a fresh load.
            // The login == null check stops a second login popup from being pushed while one is
            // already open.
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
            Centres = new List<CentreIOS>();
            Actividades = new List<ActividadIOS>();
            ItemsSelecteds = new List<ActivitatsSeleccionadesIOS>();
            gruporeservas.IsVisible = true;
            lblInfoCentre.Text = "";
            // The call is made only when the centre list is empty. Config.Centres is checked again
            // afterwards, so centres are listed only if it is non-empty by then.
            if (Config.Centres == "") { cWSValnoria.ActiveClubsGet(); }
            if (Config.Centres != "")
            {
                // Records are separated by '»' and each one splits on '«' into code, description
                // and info. A record with fewer than three parts throws here, and nothing in
                // Cargar catches it.
                string[] s = Config.Centres.Split('»');

                // Stays -1 when no code matches Config.CentroSeleccionado, which leaves the picker
                // with no selection and the info label empty.
                int iPos = -1;
                for(int i=0;i< s.Length; i++)
                {
                    string sCentro = s[i].Split('«')[0];
                    string sDescrip = s[i].Split('«')[1];
                    string sInfo = s[i].Split('«')[2];
                    if (sCentro== Config.CentroSeleccionado)
                    {
                        iPos = i;
                        lblInfoCentre.Text = sInfo;
                    }
                    Centres.Add(new CentreIOS() { Codi = sCentro, Descripcio = sDescrip, InfoHTML = sInfo });
                }

                this.BindingContext = this;
                lstCentres.SelectedIndex = iPos;
            }

            
            txtDate.Format = Config.DateFormat;

            lblcentro.Text = Config.GetLang("club");
            lblfecha.Text = Config.GetLang("fecha");
            lblActividad.Title = Config.GetLang("actividad");
            lblHorario.Title = Config.GetLang("horariodur");
            lblSala.Title = Config.GetLang("sala");
            lblDisponibles.Title = Config.GetLang("disponibles");
            btnReservar.Text = Config.GetLang("reservar");

            // Ends in the hidden state, so nothing is listed until btnShow is pressed.
            Ocultar();
        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                // Removal errors are swallowed. The field is cleared anyway, so a later
                // OnAppearing can push a new login popup.
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }

            login = null;
            Cargar();
        }
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
                // Unlike Login_OnRegister, this does not load the page. If the user is still not
                // logged in, the next OnAppearing shows the login again.
                login = null;
        }

        private void ShowWsResult()
        {
            // Type 0 shows an info popup with happy set to false, 1 shows an error and 2 shows an
            // info popup with happy set to true. Any other value shows nothing.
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
            PopupNavigation.Instance.RemovePageAsync(pageError);
            pageError = null;
        }
        private void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK);
            pageOK = null;
        }

        protected override bool OnBackButtonPressed()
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

            // Returning true marks the back press as handled, so the page stays put and only the
            // open popups are removed.
            return true;
        }


        private void lstCentres_SelectedIndexChanged(object sender, EventArgs e)
        {
            Ocultar();
            try
            {
                // A null selection throws on cen.Codi, and the empty catch swallows it, leaving
                // Config.CentroSeleccionado unchanged.
                CentreIOS cen = (CentreIOS)lstCentres.SelectedItem;
                Config.CentroSeleccionado = cen.Codi;


                grdreservas.ResolveLayoutChanges();
            }
            catch { }
        }
        private void txtDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Ocultar();
        }

        private void Ocultar()
        {
            // Runs before lstTipus is reset on the next line, so the handler that the reset fires
            // does not refilter.
            bOcult = true;
            grdtipussala.IsVisible = false;
            lstTipus.SelectedIndex = 0;
            grdreservas.ItemsSource = null;
            btnReservar.IsEnabled = false;
            lblInfoCentre.IsVisible = false;

            // The null checks cover calls made before Cargar has created the lists, for example
            // from the picker events.
            if (Actividades != null) { Actividades.Clear(); }
            if (ItemsSelecteds != null) { ItemsSelecteds.Clear(); }

            grdreservas.ResolveLayoutChanges();
        }

        private async void btnShow_Clicked(object sender, EventArgs e)
        {
            try
            {
                string centro = Config.CentroSeleccionado;
                // The service receives the date as year-month-day with a four-digit year, whatever
                // Config.DateFormat shows to the user.
                string sdate = txtDate.Date.ToString("yyyy-MM-dd");
                string spermite = "S";
                // Clears Actividades and ItemsSelecteds before the fetch, so a new list never
                // inherits ticks from the previous centre or date.
                Ocultar();

                if (centro != "" && sdate != "" && sdate != null && spermite == "S")
                {
                    using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Clear))
                    {
                        // Waits one second with the loading overlay shown before the service call,
                        // which runs synchronously on this thread.
                        await Task.Delay(1000);

                        string activities = ""; string infodate = ""; string warningmsg = "";
                        // On failure the service's own message is shown through ShowWsResult. On
                        // success a non-empty warning is shown in lblInfoCentre even when no
                        // activities come back.
                        if (!cWSValnoria.ListReservas(centro, sdate, out activities, out infodate, out warningmsg))
                        {
                            ShowWsResult();
                        }
                        else
                        {
                            if (warningmsg != "")
                            {
                                lblInfoCentre.Text = warningmsg;
                                lblInfoCentre.IsVisible = true;
                            }

                            if (activities != "")
                            {
                                using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Clear))
                                {
                                    await Task.Delay(1000);
                                    try
                                    {
                                        // Activities are separated by '|' and their fields by '&',
                                        // in this order: code, description, schedule, room,
                                        // available count, reservation id, group. For example, a
                                        // record whose fifth field is "0" is added disabled, and
                                        // "3" is added enabled. A malformed record throws, and the
                                        // inner catch drops the whole list.
                                        string[] acti = activities.Split('|');
                                        grdreservas.ItemsSource = null;
                                        DataRows = new ObservableCollection<object>();
                                        Actividades.Clear();
                                        for (int i = 0;i<acti.Length; i++)
                                        {
                                            bool oenabled = true;
                                            if (Convert.ToInt32(acti[i].Split('&')[4]) <= 0) { oenabled = false; }
                                            Actividades.Add(new ActividadIOS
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
                                                Grup = acti[i].Split('&')[6]
                                            });
                                             DataRows.Add(Actividades[Actividades.Count-1]);
                                        }
                                        grdreservas.ItemsSource = DataRows;
                                        btnReservar.IsEnabled = false;
                                        grdreservas.ResolveLayoutChanges();
                                    }
                                    catch { }
                                }
                            }

                        }
                    }
                }
                else
                {
                    if (centro != "" && sdate != "" && sdate != null && spermite != "S")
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


        private void lstTipus_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!bOcult)
            {
                try
                {
                    TipologiaSalaIOS tip = (TipologiaSalaIOS)this.lstTipus.SelectedItem;
                    VisibleActivities(tip.Codi);
                }
                catch { }
            }
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Plugin.InputKit.Shared.Controls.CheckBox chk = (Plugin.InputKit.Shared.Controls.CheckBox)sender;
            // ClassId must hold a position in Actividades; a non-numeric or out-of-range value
            // throws here, and nothing in this handler catches it.
            int idx = Convert.ToInt32(chk.ClassId.ToString());
            if (chk.IsChecked)
            {
                bool bEncontrado = false;
                for (int i = 0; i < ItemsSelecteds.Count; i++)
                {
                    if (ItemsSelecteds[i].IdReserva == Actividades[idx].IdReserva)
                    {
                        bEncontrado = true;
                        // Setting i to Count ends the loop after the first match.
                        i = ItemsSelecteds.Count;
                    }
                }
                if (!bEncontrado)
                {
                    ItemsSelecteds.Add(new ActivitatsSeleccionadesIOS { IdReserva = Actividades[idx].IdReserva });
                }
            }
            else
            {
                // Walks backwards so that removing an entry does not skip the one after it.
                for (int i = ItemsSelecteds.Count - 1; i >= 0; i--)
                {
                    if (ItemsSelecteds[i].IdReserva == Actividades[idx].IdReserva)
                    {
                        ItemsSelecteds.Remove(ItemsSelecteds[i]);
                    }
                }
            }

            btnReservar.IsEnabled = false;
            // The button is enabled only while at least one reservation id is selected.
            if (GetSeleccionadas() != "") { btnReservar.IsEnabled = true; }
        }



        private async void btnReservar_Clicked(object sender, EventArgs e)
        {
            try
            {
                string sActis = GetSeleccionadas();
                if (sActis != "")
                {
                    // Clears the list and the selections before the call, so the user has to fetch
                    // again to see updated availability.
                    Ocultar();

                    using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Clear))
                    {
                        await Task.Delay(1000);
                        string sdate = txtDate.Date.ToString("yyyy-MM-dd");
                        if (!cWSValnoria.Reservar(Config.CentroSeleccionado, sdate, sActis))
                        {

                        }

                        // Shown whatever Reservar returns, so both success and failure messages
                        // come from the service's last result.
                        ShowWsResult();
                    }
                }

            }
            catch (Exception ex)
            {
                ShowError(ex.Message.ToString());
            }
        }

        private string GetSeleccionadas()
        {
            string sret = "";
            try
            {
                string senvio = "";
                for (int i = 0; i < ItemsSelecteds.Count; i++)
                {
                    if (senvio != "") { senvio += "|"; }
                    // Ids are joined with '|', and each '@' in an id becomes '#'. For example,
                    // "12@A" and "15@B" give "12#A|15#B". No selection gives "", and a null list
                    // is caught and also gives "".
                    senvio += ItemsSelecteds[i].IdReserva.Replace('@', '#');

                }
                sret = senvio;
            }
            catch{}
            return sret;
        }


        private void VisibleActivities(string tipus)
        {
            grdreservas.ItemsSource = null;
            DataRows = new ObservableCollection<object>();
            // First copies every activity already flagged Checked into ItemsSelecteds, without
            // duplicates, so rows about to be hidden keep their selection.
            for (int i=0; i < Actividades.Count;i++)
            {
                if (Actividades[i].Checked)
                {
                    bool bEncontrado = false;
                    for (int j = 0; j < ItemsSelecteds.Count; j++)
                    {
                        if (ItemsSelecteds[j].IdReserva == Actividades[i].IdReserva)
                        {
                            bEncontrado = true;
                            j = ItemsSelecteds.Count;
                        }
                    }
                    if (!bEncontrado) 
                    {
                        ItemsSelecteds.Add(new ActivitatsSeleccionadesIOS { IdReserva = Actividades[i].IdReserva });
                    }
                }
                // Then shows only activities whose Grup equals the chosen code, or all when the
                // code is "". Each shown row is re-flagged Checked when its id is in
                // ItemsSelecteds.
                if (Actividades[i].Grup == tipus || tipus=="")
                {
                    for (int j = 0; j < ItemsSelecteds.Count; j++)
                    {
                        if (ItemsSelecteds[j].IdReserva == Actividades[i].IdReserva)
                        {
                            Actividades[i].Checked = true;
                            j = ItemsSelecteds.Count;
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
