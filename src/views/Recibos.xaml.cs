/*
 * A receipts page that shows the logged-in user's bills for a chosen date range. Each time the
 * page appears, it either prepares the form or pushes a login popup; closing that popup with a
 * register event prepares the form. Cargar asks the web service for bills between the two pickers'
 * dates and parses the delimited reply into MisRecibos rows for grdBilling. Errors and service
 * messages appear as ErrorPage or OkPage popups, and the page keeps a reference to each so the
 * back handlers can remove it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using System.Threading.Tasks;
using DataGridSam;
using Bellario.Clases;
using System.Collections.ObjectModel;
using Bellario.Controls;
using Bellario.Messages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Recibos : ContentPage
    {
        /// <summary>
        /// Rebuilt as a new collection on every successful load, holding the same objects as
        /// lRecibos.
        /// </summary>
        public ObservableCollection<object> DataRows = null;
        /// <summary>
        /// Each holds the popup currently shown, so its back handler and OnBackButtonPressed can
        /// remove it.
        /// </summary>
        private OkPage pageOK = null;
        private ErrorPage pageError = null;
        /// <summary>
        /// Non-null while the login popup is open; the check in OnAppearing uses this so a popup is
        /// not pushed again.
        /// </summary>
        private LoginPage login = null;
        public IList<MisRecibos> lRecibos { get; private set; }
        public Recibos()
        {
            InitializeComponent();
            // These values are read once, at construction; OnAppearing does not refresh them after
            // a later login.
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            RecibosPage.Title = Config.GetTitleApp(Config.GetLang("misrecibos"));
            txtDateIni.Format= Config.DateFormat;
            txtDateFin.Format = Config.DateFormat;
        }
        protected override void OnAppearing()
        {
            // The form group is hidden on every appearance and shown again only by
            // CargarFormulario, so a user who is not logged in never sees it.
            grdPerson.IsVisible = false;
            gruporeservas.IsVisible = false;
            if (Config.UserLogged)
            {
                CargarFormulario();
            }
            else //Login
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
        /// This is the only place that creates lRecibos, so Cargar depends on it having run first.
        /// </summary>
        private void CargarFormulario()
        {
            gruporeservas.IsVisible = true;
            lRecibos = new List<MisRecibos>();
            lblfecha.Text = Config.GetLang("fechaini");
            lblfechafin.Text = Config.GetLang("fechafin");
            lblData.Title = Config.GetLang("fecha"); 
            lblConcept.Title = Config.GetLang("concepto"); 
            lblStatus.Title = Config.GetLang("estado");
            lblAmount.Title = Config.GetLang("importe");
            BindingContext = this;
        }
        private async void Cargar(bool mostrar9033)
        {
            string fecini = txtDateIni.Date.ToString("yyyy-MM-dd");
            string fecfin = txtDateFin.Date.ToString("yyyy-MM-dd");
            // Compare returns zero or less when the start date is on or before the end date, so a
            // one-day range still queries. A start after the end does nothing and shows no
            // message.
            int result = DateTime.Compare(txtDateIni.Date, txtDateFin.Date);
            if (result <= 0)  //si es menor o igual a la fecha seleccionada
            {
                // The overlay is disposed when the block ends, including on the early return after
                // a failed call.
                using (var loading = UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
                {
                    await Task.Delay(1000);
                    string recibosws = "";
                    // The grid is cleared before the call, so old rows are gone even if the
                    // service fails or returns nothing.
                    grdBilling.ItemsSource = null;
                    grdBilling.ResolveLayoutChanges();
                    if (!cWSValnoria.CustomerBillGet(out recibosws, fecini, fecfin))
                    {                    
                            // Shows the service's own message instead of a parse error.
                            ShowWsResult();                    
                        return;
                    }
                    // An empty reply leaves the grid empty and shows no popup.
                    if (recibosws != "")
                    {
                        try
                        {
                            // The service returns receipts separated by '#', each with
                            // '&'-separated fields in the order status, amount, concept, bill
                            // code, status text, date. A short record throws an index error here,
                            // and the catch below then drops the whole list, so the grid stays
                            // cleared, and shows the error.
                            string[] recibos = recibosws.Split('#');
                            grdBilling.ItemsSource = null;
                            DataRows = new ObservableCollection<object>();
                            // lRecibos is created only in CargarFormulario, so this needs the page
                            // to have loaded after a login; otherwise the catch shows the
                            // exception.
                            lRecibos.Clear();
                            for (int i = 0; i < recibos.Length; i++)
                            {
                                lRecibos.Add(new MisRecibos()
                                {
                                    Status = recibos[i].Split('&')[0],
                                    AmountTotal= recibos[i].Split('&')[1],
                                    Concept = recibos[i].Split('&')[2],
                                    BillCode = recibos[i].Split('&')[3],
                                    StatusLiteral = recibos[i].Split('&')[4],
                                    BillDate = DateTime.ParseExact(recibos[i].Split('&')[5], Config.DateFormat, null).ToString(Config.DateFormat),
                                    Visible = true,
                                    Checked = false,
                                    BackColor = Color.FromHex("#017AA2")
                                });
                                // Any status other than "01" marks the row not Visible and gives
                                // it a different back color. For example, a record starting
                                // "02&..." is still listed, but flagged this way.
                                if (lRecibos[lRecibos.Count - 1].Status != "01")
                                {
                                    lRecibos[lRecibos.Count - 1].Visible = false;
                                    lRecibos[lRecibos.Count - 1].BackColor = Color.FromHex("#CCCCCC");
                                }
                                DataRows.Add(lRecibos[lRecibos.Count - 1]);
                            }
                            grdBilling.ItemsSource = DataRows;
                            grdBilling.ResolveLayoutChanges();

                        }
                        catch (Exception ex)
                        {
                            ShowError(ex.Message.ToString());
                        }
                    }
                }
            }
        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                // Errors from removing the popup are ignored, and the reference is cleared either
                // way.
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch
            {
            }
            // Clearing login lets a later OnAppearing push a fresh popup if the user is logged out
            // again.
            login = null;
            CargarFormulario();
        }
        /// <summary>
        /// Unlike the register path, this leaves the form unloaded. The page stays empty until it
        /// appears again and shows the login popup.
        /// </summary>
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
        private void ShowWsResult()
        {
            // Only the three listed return types produce a popup; any other value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case (int)eReturnTypeWS.Normal:
                    ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case (int)eReturnTypeWS.Failed:
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case (int)eReturnTypeWS.Correct:
                    ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }
        }

        private async void ShowError(string str)
        {
            // Each call replaces the stored reference, so the back handler removes the most
            // recently shown page.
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
            PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page never navigates back this
        /// way. It only removes any open error or info popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                //Control pages
                if (pageError != null) PopupNavigation.Instance.RemovePageAsync(pageError, true);
            }
            catch
            {
            }

            try
            {
                //Control pages
                if (pageOK != null) PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            }
            catch
            {
            }

            return true;
        }

         
        private async void btnPagarRebut_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            string billcode = btn.ClassId;
            // Cargar is async void, so it returns at its first await and this using block ends
            // then. This outer overlay closes while Cargar's own overlay is still shown.
            using (var loading = UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
            {
                await Task.Delay(1000);
                Cargar(false);
            }
        }

        /// <summary>
        /// Any property change on the picker clears the grid, so the rows shown always match the
        /// current range. The user must press the show button again to reload.
        /// </summary>
        private void txtDateFin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            grdBilling.ItemsSource = null;
            grdBilling.ResolveLayoutChanges();
        }

        private void txtDateIni_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            grdBilling.ItemsSource = null;
            grdBilling.ResolveLayoutChanges();
        }

        private void btnShow_Clicked(object sender, EventArgs e)
        {
            Cargar(false);
        }

        private void chk_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

        }
    }
}
