/*
 * Lets a logged-in user pick an activity and a date, then draws a schedule grid of rooms, hours
 * and minute intervals in which taken slots show as red boxes and free slots as checkboxes.
 * OnAppearing either loads the activity list or first shows a login popup that calls back into
 * Cargar. btnShow_Clicked fills the Sales, IntervalsSala, HoresSala and Espais lists and builds
 * one nested Grid per room inside grdHorarios. Each checkbox stores its index in Espais, so the
 * checkbox handler and the booking button read the same list. LimpiarHorarios tears down both the
 * grid and the lists whenever the activity or date changes.
 */
using Bellario.Clases;
using Bellario.Controls;
using Bellario.Messages;
using DataGridSam;
using HtmlAgilityPack;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservarEspais : ContentPage
    {

        /// <summary>
        /// Activity entry offered for selection; Codi is the key copied into every room, interval,
        /// hour and slot built for it.
        /// </summary>
        public class Activitats
        {
            public string Descripcio
            {
                get;
                set;
            }
            public string Codi
            {
                get;
                set;
            }
            /// <summary>
            /// Returning Descripcio lets a list control that shows items without a display binding
            /// show the description instead of the type name.
            /// </summary>
            public override string ToString()
            {
                return Descripcio;
            }
        }
        /// <summary>
        /// Rebuilt by Cargar each time the page loads; btnShow_Clicked casts the selected picker
        /// item back to this type.
        /// </summary>
        public IList<Activitats> Activitat { get; private set; }


        /// <summary>
        /// Room belonging to an activity; its Codi is matched against the CodiSala of intervals,
        /// hours and slots.
        /// </summary>
        public class ActivitatsEspais
        {
            public string Descripcio
            {
                get;
                set;
            }
            public string CodiActivitat
            {
                get;
                set;
            }
            public string Codi
            {
                get;
                set;
            }
            public override string ToString()
            {
                return Descripcio;
            }
        }
        /// <summary>
        /// Null until btnShow_Clicked fills it and again after LimpiarHorarios; each entry becomes
        /// one row of grdHorarios.
        /// </summary>
        public IList<ActivitatsEspais> Sales { get; private set; }

        /// <summary>
        /// One hour row of a room's table, such as "08:00"; Hora is compared as text with
        /// TaulaEspais.Hora.
        /// </summary>
        public class ActivitatsHoresEspai
        {
            public string Hora
            {
                get;
                set;
            }
            public string CodiActivitat
            {
                get;
                set;
            }
            public string CodiSala
            {
                get;
                set;
            }
            public override string ToString()
            {
                return Hora;
            }
        }
        /// <summary>
        /// Hour rows for every room together, filtered per room by CodiSala and CodiActivitat when
        /// the table is drawn.
        /// </summary>
        public IList<ActivitatsHoresEspai> HoresSala { get; private set; }

        /// <summary>
        /// One minute column of a room's table, such as "15"; Interval is compared as text with
        /// TaulaEspais.Minut.
        /// </summary>
        public class ActivitatsIntervals
        {
            public string Interval
            {
                get;
                set;
            }
            public string CodiActivitat
            {
                get;
                set;
            }
            public string CodiSala
            {
                get;
                set;
            }
            public override string ToString()
            {
                return Interval;
            }
        }
        /// <summary>
        /// Minute columns for every room together; list order fixes the left-to-right column order
        /// in each room's table.
        /// </summary>
        public IList<ActivitatsIntervals> IntervalsSala { get; private set; }

        /// <summary>
        /// One slot keyed by activity, room, Hora and Minut. Ocupada entries are drawn as red
        /// boxes; free entries are added while drawing and get a checkbox whose ClassId is the
        /// entry's index.
        /// </summary>
        public class TaulaEspais
        {
            public string IdConcepte
            {
                get;
                set;
            }
            public string CodiActivitat
            {
                get;
                set;
            }
            public string CodiSala
            {
                get;
                set;
            }
            public string Hora
            {
                get;
                set;
            }
            public string Minut
            {
                get;
                set;
            }
            public bool Ocupada
            {
                get;
                set;
            }
            /// <summary>
            /// Set only by Chk_CheckedChanged; btnReservar_Clicked books the entries where this is
            /// true.
            /// </summary>
            public bool Seleccionada
            {
                get;
                set;
            }            
        }
        /// <summary>
        /// Starts with the taken slots, then grows by one free entry per checkbox drawn, so
        /// checkbox indexes stay valid only until LimpiarHorarios clears it.
        /// </summary>
        public IList<TaulaEspais> Espais { get; private set; }


        /// <summary>
        /// Localizes the page title and the two labels through Config.GetLang before anything else
        /// is shown.
        /// </summary>
        public ReservarEspais()
        {
            InitializeComponent();
            ReservarEspaisPage.Title = Bellario.Clases.Config.GetTitleApp(Bellario.Clases.Config.GetLang("espacios"));

            lblactis.Text = Bellario.Clases.Config.GetLang("tipologia");
            lblfecha.Text = Bellario.Clases.Config.GetLang("fecha");
        }
        #region Load and control pages

        /// <summary>
        /// The reservation group is hidden on every appearance and shown again only when Cargar
        /// succeeds.
        /// </summary>
        protected override void OnAppearing()
        {
            gruporeservas.IsVisible = false;

            if (Bellario.Clases.Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                // The null check keeps a second login popup from being pushed if the page appears
                // again while one is already open.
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
        /// Shows the user's name and active club, then fills the activity list.
        /// </summary>
        private void Cargar()
        {
            try
            {
                lblperson.Text = Bellario.Clases.Config.UserName;
                lblactiveclub.Text = Bellario.Clases.Config.UserActiveClub;            

                Activitat = new List<Activitats>();
                Activitat.Add(new Activitats() { Codi = "A1", Descripcio = "Activitat 1" });
                Activitat.Add(new Activitats() { Codi = "A2", Descripcio = "Activitat 2" });
                Activitat.Add(new Activitats() { Codi = "A3", Descripcio = "Activitat 3" });

                // Activitat is filled before the page becomes its own binding context, so bindings
                // evaluated at that point find the three entries.
                this.BindingContext = this;
                gruporeservas.IsVisible = true;
            }
            catch
            {
                // Any failure while loading leaves the whole reservation group hidden rather than
                // half filled.
                gruporeservas.IsVisible = false;
            }


        }


        /// <summary>
        /// After a successful login the popup is removed and its reference cleared, then the page
        /// loads as if the user had been logged in already.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            // Clearing the reference lets OnAppearing push a new login popup later if needed.
            login = null;

            Cargar();
        }

        /// <summary>
        /// Closing the login without logging in removes the popup but skips Cargar, so the
        /// reservation group stays hidden.
        /// </summary>
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            login = null;
        }

        /// <summary>
        /// Maps the last web service result type to a popup: 0 is plain info, 1 an error, 2 a happy
        /// info; any other value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0: ShowInfo(cWSValnoria.wsReturnedMessage, false); break;
                case 1: ShowError(cWSValnoria.wsReturnedMessage); break;
                case 2: ShowInfo(cWSValnoria.wsReturnedMessage, true); break;
            }
        }

        /// <summary>
        /// Keeps the popup in pageError so the back handlers can remove it.
        /// </summary>
        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError);
        }
        /// <summary>
        /// happy is passed straight to OkPage; the popup is kept in pageOK so pageOK_OnBack and the
        /// back button can remove it.
        /// </summary>
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK);
        }

        /// <summary>
        /// Removes whichever page pageError refers to when the event fires, then clears the field.
        /// </summary>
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

        /// <summary>
        /// Closes any open error or info popup; returning true marks the back press as handled, so
        /// it never navigates away from this page.
        /// </summary>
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
            return true;
        }
        #endregion


        /// <summary>
        /// Popup references shared between the Show methods, their OnBack handlers and
        /// OnBackButtonPressed; null means none is open.
        /// </summary>
        Messages.OkPage pageOK = null;
        Messages.ErrorPage pageError = null;
        /// <summary>
        /// Non-null only while the login popup is open; OnAppearing relies on this to avoid pushing
        /// it twice.
        /// </summary>
        LoginPage login = null;

        /// <summary>
        /// A new activity makes the drawn table stale, so it is removed until the user asks to show
        /// it again.
        /// </summary>
        private void lstActivitades_SelectedIndexChanged(object sender, EventArgs e)
        {
            LimpiarHorarios();
           
        }

        /// <summary>
        /// The handler does not look at e.PropertyName, so any property change it receives clears
        /// the table.
        /// </summary>
        private void txtDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LimpiarHorarios();
        }

        /// <summary>
        /// Removes every view and row from grdHorarios and sets all four schedule lists to null,
        /// which also makes btnReservar_Clicked do nothing until the table is rebuilt.
        /// </summary>
        private void LimpiarHorarios()
        {
            // With two rooms the grid has six rows and three children (two room grids and the
            // button), so the loop removes three rows from the end and Clear removes the rest.
            int intN = grdHorarios.RowDefinitions.Count;
            if (intN > 0)
            {
                // Children are copied first because removing from Children while enumerating it
                // would change the collection under the foreach.
                List<View> views = new List<View>();
                foreach (View vw in grdHorarios.Children)
                {
                    views.Add(vw);
                }
                foreach (View vw in views)
                {
                    grdHorarios.Children.Remove(vw);
                    grdHorarios.RowDefinitions.RemoveAt(intN - 1);
                    intN -= 1;
                }
                // The rows without a child (the gap and the spacing around the button) go too.
                grdHorarios.RowDefinitions.Clear();
            }
            // Layout is refreshed both after removing views and after clearing the lists.
            this.gruporeservas.ResolveLayoutChanges();

            if (Sales != null)
            {
                Sales.Clear();
                Sales = null;
            }
            if (HoresSala != null)
            {
                HoresSala.Clear();
                HoresSala = null;
            }
            if (IntervalsSala != null)
            {
                IntervalsSala.Clear();
                IntervalsSala = null;
            }
            if (Espais != null)
            {
                Espais.Clear();
                Espais = null;
            }
            this.gruporeservas.ResolveLayoutChanges();
        }

        /// <summary>
        /// Clears any previous table, then builds the schedule for the selected activity and date;
        /// with nothing selected the area just stays empty.
        /// </summary>
        private void btnShow_Clicked(object sender, EventArgs e)
        {
            LimpiarHorarios();

            if (lstActivitades.SelectedIndex != -1)
            {
                try
                {
                    //Recuperamos los valores
                    Activitats itemEsport = (Activitats)lstActivitades.SelectedItem;
                    string strEsport = itemEsport.Codi;

                    // The date is formatted as year-month-day text; it is not used further when
                    // building the table.
                    string strDate = txtDate.Date.ToString("yyyy-MM-dd");

                    if ((strEsport != "") && (strDate != ""))
                    {
                        //Datos de prueba
                        Sales = new List<ActivitatsEspais>();
                        HoresSala = new List<ActivitatsHoresEspai>();
                        IntervalsSala = new List<ActivitatsIntervals>();
                        Espais = new List<TaulaEspais>();

                        // Both rooms take the selected activity's code, so every later match on
                        // CodiActivitat holds and only CodiSala separates the rooms.
                        Sales.Add(new ActivitatsEspais() { Codi = "S1", CodiActivitat = itemEsport.Codi, Descripcio = "Sala 1" });
                        Sales.Add(new ActivitatsEspais() { Codi = "S2", CodiActivitat = itemEsport.Codi, Descripcio = "Sala 2" });
                      
                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Interval = "00" });
                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Interval = "15" });
                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Interval = "30" });
                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Interval = "45" });

                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Interval = "00" });
                        IntervalsSala.Add(new ActivitatsIntervals() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Interval = "15" });
                        
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "08:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "09:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "10:00" }); 
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "11:00" }); 
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "12:00" }); 
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "13:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "14:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "15:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "16:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "17:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "18:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "19:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "20:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "21:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "22:00" });


                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "08:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "09:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "10:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "11:00" });
                        HoresSala.Add(new ActivitatsHoresEspai() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "12:00" });

                        
                        // Taken slots. For example S1 at 10:00 minute 45 is taken, so that cell of
                        // room S1 is drawn as a red box instead of a checkbox.
                        Espais.Add(new TaulaEspais() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "10:00", Minut = "45", Ocupada = true, Seleccionada = false });
                        Espais.Add(new TaulaEspais() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "12:00", Minut = "45", Ocupada = true, Seleccionada = false });
                        Espais.Add(new TaulaEspais() { CodiSala = "S1", CodiActivitat = itemEsport.Codi, Hora = "11:00", Minut = "00", Ocupada = true, Seleccionada = false });
                        
                        Espais.Add(new TaulaEspais() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "08:00", Minut = "00", Ocupada = true, Seleccionada = false });
                        Espais.Add(new TaulaEspais() { CodiSala = "S2", CodiActivitat = itemEsport.Codi, Hora = "11:00", Minut = "15", Ocupada = true, Seleccionada = false });


                        int num = 0;

                        // One pass per room: build a nested grid with a title row, an interval
                        // header row and one row per hour, then place it in row iSales of
                        // grdHorarios.
                        for (int iSales = 0; iSales < Sales.Count; iSales++)
                        {
                            num = 0;
                            // grdHorarios starts empty after LimpiarHorarios, so this row has
                            // index iSales and matches the Add at the end of the pass.
                            grdHorarios.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                            Grid g = new Grid();
                            g.VerticalOptions = LayoutOptions.CenterAndExpand;
                            g.HorizontalOptions = LayoutOptions.CenterAndExpand;

                            // Column 0, 50 wide, holds the hour labels.
                            ColumnDefinition cd = new ColumnDefinition();
                            cd.Width = 50;
                            g.ColumnDefinitions.Add(cd);

                            // Adds one 50-wide column per interval of this room and counts them in
                            // num; S1 has four intervals, giving five columns, and S2 two, giving
                            // three.
                            for (int i = 0; i < IntervalsSala.Count; i++)
                            {
                                if (IntervalsSala[i].CodiActivitat == Sales[iSales].CodiActivitat && IntervalsSala[i].CodiSala == Sales[iSales].Codi)
                                {
                                    cd = new ColumnDefinition();
                                    cd.Width = 50;
                                    g.ColumnDefinitions.Add(cd);
                                    num += 1;
                                }
                            }


                            g.ColumnSpacing = 0;
                            g.RowSpacing = 0;
                            
                            // Row 0 holds the room title.
                            g.RowDefinitions.Add(new RowDefinition());

                            Label lab = new Label
                            {
                                Text = Sales[iSales].Descripcio,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Background = new SolidColorBrush(Color.FromHex("#017AA2")),
                                TextColor = Color.White,
                                MinimumHeightRequest = 40,
                                HeightRequest = 40,
                                MinimumWidthRequest = 40,
                                WidthRequest = 40,
                                FontSize = 16,
                                IsVisible = true
                            };
                            g.Children.Add(lab, 0, 0);
                            // The title spans the hour column plus every interval column, five
                            // columns for S1.
                            lab.SetValue(Grid.ColumnSpanProperty, num + 1);
                            
                            g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            int intColumn = 0;
                            // Row 1 holds the interval headers, so intRow is 1 here.
                            int intRow = g.RowDefinitions.Count - 1;

                            // intColumn is raised before each Add, so the first interval header
                            // lands in column 1, to the right of the hour column.
                            for (int i = 0; i < IntervalsSala.Count; i++)
                            {
                                if (IntervalsSala[i].CodiActivitat == Sales[iSales].CodiActivitat && IntervalsSala[i].CodiSala == Sales[iSales].Codi)
                                {
                                    Label lab2 = new Label
                                    {
                                        Text = IntervalsSala[i].Interval,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        IsVisible = true,
                                        FontSize = 16,
                                        Background = new SolidColorBrush(Color.FromHex("#017AA2")),
                                        TextColor = Color.White,
                                        MinimumHeightRequest = 40,
                                        HeightRequest = 40,
                                        WidthRequest = 40,
                                        MinimumWidthRequest = 40
                                    };
                                    intColumn += 1;
                                    g.Children.Add(lab2, intColumn, intRow);
                                }
                            }


                            // Hour labels go in column 0 of a new row each; S1 gets rows 2 to 16
                            // for its fifteen hours, S2 rows 2 to 6.
                            intColumn = 0;
                            for (int i = 0; i < HoresSala.Count; i++)
                            {
                                if (HoresSala[i].CodiActivitat == Sales[iSales].CodiActivitat && HoresSala[i].CodiSala == Sales[iSales].Codi)
                                {
                                    Label lab2 = new Label
                                    {
                                        Text = HoresSala[i].Hora,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        IsVisible = true,
                                        FontSize = 16,
                                        Background = new SolidColorBrush(Color.FromHex("#017AA2")),
                                        TextColor = Color.White,
                                        WidthRequest = 100,
                                        MinimumHeightRequest = 40,
                                        HeightRequest = 40
                                    };
                                    g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                                    intRow = g.RowDefinitions.Count - 1;
                                    g.Children.Add(lab2, intColumn, intRow);

                                    // inumN counts the matching intervals with the same filter and
                                    // order as the header loop, so the nth cell of an hour row
                                    // lies under the nth interval header in column n.
                                    bool blExisteix = false;
                                    int inumN = 0;
                                    for (int i2 = 0; i2 < IntervalsSala.Count; i2++)
                                    {
                                        if (IntervalsSala[i2].CodiActivitat == Sales[iSales].CodiActivitat && IntervalsSala[i2].CodiSala == Sales[iSales].Codi)
                                        {
                                            inumN += 1;

                                            string strHora = HoresSala[i].Hora;
                                            string strMinut = IntervalsSala[i2].Interval;
                                            blExisteix = false;
                                            // Looks for a slot with the same room, activity, hour
                                            // and minute; the lookup does not check Ocupada.
                                            // Setting i3 to Espais.Count ends the loop at the
                                            // first match.
                                            for (int i3 = 0; i3 < Espais.Count; i3++)
                                            {
                                                if ((Espais[i3].CodiSala == Sales[iSales].Codi) && (Espais[i3].CodiActivitat == Sales[iSales].CodiActivitat) && (Espais[i3].Minut == strMinut) && (Espais[i3].Hora == strHora))
                                                {
                                                    blExisteix = true;
                                                    i3 = Espais.Count;
                                                }
                                            }
                                            if (blExisteix)
                                            {
                                                // A taken slot is drawn as a 20 by 20 red box and
                                                // has no checkbox, so it can never be marked
                                                // Seleccionada.
                                                BoxView bw = new BoxView();
                                                bw.Color = Color.IndianRed;
                                                bw.VerticalOptions = LayoutOptions.CenterAndExpand;
                                                bw.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                                bw.HeightRequest = 20;
                                                bw.WidthRequest = 20;
                                                bw.IsVisible = true;
                                                bw.BackgroundColor = Color.IndianRed;
                                                g.Children.Add(bw, inumN, intRow);
                                            }
                                            else
                                            {
                                                CheckBox chk = new CheckBox();
                                                chk.VerticalOptions = LayoutOptions.CenterAndExpand;
                                                chk.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                                chk.IsVisible = true;
                                                chk.IsChecked = false;
                                                chk.IsEnabled = true;
                                                // Each free cell adds its own slot to Espais; the
                                                // first one, S1 at 08:00 minute 00, gets index 5
                                                // after the five taken slots.
                                                Espais.Add(new TaulaEspais() { CodiSala = Sales[iSales].Codi, CodiActivitat = itemEsport.Codi, Hora = strHora, Minut = strMinut, Ocupada = false, Seleccionada = false });
                                                // ClassId carries the Espais index so
                                                // Chk_CheckedChanged can find the slot without
                                                // searching.
                                                chk.ClassId = (Espais.Count - 1).ToString();
                                                chk.CheckedChanged += Chk_CheckedChanged;
                                                g.Children.Add(chk, inumN, intRow);
                                            }
                                        }
                                    }
                                }
                            }
                            g.IsVisible = true;
                            grdHorarios.Children.Add(g, 0, iSales);
                            // Layout is refreshed after each room so the nested grid is measured
                            // before the next one is added.
                            grdHorarios.ResolveLayoutChanges();
                        }

                        // After the room rows come one empty auto row and one row for the button;
                        // with two rooms these are rows 2 and 3.
                        grdHorarios.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        grdHorarios.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        Button myButton = new Button();
                        myButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        myButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                        myButton.Text = Bellario.Clases.Config.GetLang("reservar");
                        // The style comes from the application resources under ButtonAction; any
                        // exception while building, such as a missing resource, is caught below
                        // and leaves the rows already added in place.
                        myButton.Style= (Style)Xamarin.Forms.Application.Current.Resources["ButtonAction"];
                        myButton.Clicked += btnReservar_Clicked;
                     
                        // Count minus one is the second row just added, row 3 with two rooms.
                        grdHorarios.Children.Add(myButton, 0, grdHorarios.RowDefinitions.Count - 1);

                        // Two 50-high rows after the button leave space below it; LimpiarHorarios
                        // removes them with Clear since no child sits in them.
                        grdHorarios.RowDefinitions.Add(new RowDefinition() { Height = 50 });
                        grdHorarios.RowDefinitions.Add(new RowDefinition() { Height = 50 });

                        grdHorarios.ResolveLayoutChanges();
                        gruporeservas.ResolveLayoutChanges();
                    }
                }
                catch { }               
            }
        }

        /// <summary>
        /// Copies the checkbox state into the slot whose Espais index was stored in ClassId when
        /// the checkbox was made.
        /// </summary>
        private void Chk_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            int intId = int.Parse(chk.ClassId.ToString());

            Espais[intId].Seleccionada = chk.IsChecked;
        }

        /// <summary>
        /// Books every selected slot by showing one info popup per slot, each text joining
        /// activity, room, hour and minute with #, such as A1#S1#08:00#00.
        /// </summary>
        private void btnReservar_Clicked(object sender, EventArgs e)
        {
            //buscamos las mesas seleccionadas
            if (Espais != null)
            {
                for (int i = 0; i < Espais.Count; i++)
                {
                    if (Espais[i].Seleccionada)
                    {
                        string codiactivitat = Espais[i].CodiActivitat;
                        string codisala = Espais[i].CodiSala;
                        string strHora = Espais[i].Hora;
                        string strMinuts = Espais[i].Minut;

                        string strEspai = codiactivitat + "#" + codisala + "#" + strHora + "#" + strMinuts;

                        ShowInfo(strEspai, false);
                    }
                }
            }
            
        }

        /// <summary>
        /// Each scroll event triggers a fresh layout pass of the reservation group.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            gruporeservas.ResolveLayoutChanges();
        }


    }
}
