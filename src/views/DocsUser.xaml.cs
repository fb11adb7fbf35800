/*
 * Shows the signed-in user's documents, fetched from a web service, in a grid, and asks for login
 * first when no user is signed in. OnAppearing hides both grids; if Config reports a logged-in
 * user, CargarFormulario shows them and calls Cargar, otherwise a LoginPage popup is pushed and
 * its events call back into this page. Cargar fills lDocuments and DataRows with Documents built
 * from the returned JSON and binds DataRows to grdDocs. Failed service calls go through
 * ShowWsResult, which picks an OkPage or ErrorPage popup from the service's message type. Ticking
 * a row's checkbox requests that document by the URL held in the checkbox's ClassId.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Bellario.Messages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocsUser : ContentPage
    {
        /// <summary>
        /// Cargar calls Clear on this list, so CargarFormulario must have created it before Cargar
        /// runs.
        /// </summary>
        public IList<Documents> lDocuments { get; private set; }
        /// <summary>
        /// Rebuilt on every load and holds the same Documents instances as lDocuments; it is what
        /// grdDocs actually displays.
        /// </summary>
        public ObservableCollection<object> DataRows = null;
        /// <summary>
        /// Open message popups are kept here so their OnBack handlers and OnBackButtonPressed can
        /// remove them; null means none is open.
        /// </summary>
        OkPage pageOK = null;  
        ErrorPage pageError = null;
        /// <summary>
        /// Non-null while the login popup is open, so repeated OnAppearing calls don't stack a
        /// second login popup.
        /// </summary>
        LoginPage login = null;

	    public DocsUser()
		{
			InitializeComponent();

            lblperson.Text = Clases.Config.UserName;
            lblactiveclub.Text = Clases.Config.UserActiveClub;

            lblMostrar.Title = " ";
            lblexectime.Title = Clases.Config.GetLang("fecha");
            lbldoclit.Title = Clases.Config.GetLang("document");

            DocsUserPage.Title = Clases.Config.GetTitleApp(Clases.Config.GetLang("docsuser"));

		}

        /// <summary>
        /// Runs each time the page is shown, so both grids are hidden until a logged-in user is
        /// confirmed.
        /// </summary>
        protected override void OnAppearing()
        {
            
            grdPerson.IsVisible = false;
            gruporeservas.IsVisible = false;
            if (Clases.Config.UserLogged)
            {
                CargarFormulario();
            }
            else
            {
                if(login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login);
                }
            }
        }

        private void CargarFormulario()
        {
            gruporeservas.IsVisible = true;
            grdPerson.IsVisible = true;
            lblperson.Text = Clases.Config.UserName;
            lblactiveclub.Text = Clases.Config.UserActiveClub;

            gruporeservas.ResolveLayoutChanges();
            grdPerson.ResolveLayoutChanges();

            // A fresh list on every form load.
            lDocuments = new List<Documents>();

            Cargar();
            // The page is its own binding context, so XAML bindings resolve against its public
            // properties.
            this.BindingContext = this;
        }

        async void Cargar()
        {
            gruporeservas.IsVisible = true;
            grdPerson.IsVisible = true;


            // Loading returns a disposable; leaving the using block closes the overlay, including
            // when an exception is thrown.
            using (UserDialogs.Instance.Loading("",null, null, true, MaskType.Black))
            {
                // The await yields to the UI thread so the overlay is drawn before ListDocuments,
                // which returns its result directly, runs on this thread.
                await Task.Delay(1000);

                // The grid is detached and the list emptied before the call, so a failed call
                // leaves an empty grid rather than the previous rows.
                grdDocs.ItemsSource = null;
                grdDocs.ResolveLayoutChanges();
                lDocuments.Clear();

                Newtonsoft.Json.Linq.JArray docs = null;
                // Fills docs by ref; false means the service reported a problem, described by
                // wsReturnedMessageType and wsReturnedMessage.
                if (!cWSValnoria.ListDocuments(ref docs))
                {
                    ShowWsResult();
                }
                else
                {
                    // A successful call with null docs leaves the grid empty and shows no message.
                    if (docs != null)
                    {
                        grdDocs.ItemsSource = null;
                        DataRows = new ObservableCollection<object>();
                        foreach (var row in docs.Children())
                        {
                            // Each element must be a JSON object or the cast throws; a missing key
                            // gives a null string.
                            var doc = (Newtonsoft.Json.Linq.JObject)row;
                            string typecode = (string)doc.GetValue("DOCUMENT_TYPE_CODE");
                            string typelit = (string)doc.GetValue("DOCUMENT_TYPE_LIT");
                            string exectime = (string)doc.GetValue("EXEC_TIME");
                            string url = (string)doc.GetValue("URL");
                            
                                                        
                            lDocuments.Add(new Documents { DocumentTypeLit = typelit, DocumentTypeCode= typecode, ExecTime=exectime, Url=url});
                            // Adds the instance just appended, so three JSON rows give three
                            // entries in both collections.
                            DataRows.Add(lDocuments[lDocuments.Count - 1]);
                        }

                        grdDocs.ItemsSource = DataRows;
                        grdDocs.ResolveLayoutChanges();
                    }
                }


            }
        }


        /// <summary>
        /// Called after a successful login: the popup is closed and the form loads.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }

            // Cleared so a later OnAppearing may push a new login popup.
            login = null;

            CargarFormulario();
            Cargar();
        }
        /// <summary>
        /// Closing the login popup leaves the grids hidden.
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

        private void ShowWsResult()
        {
            // Types 0 and 2 show an OkPage with happy false and true, 1 shows an ErrorPage; any
            // other value shows nothing.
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

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError);
        }

        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK);

        }

        /// <summary>
        /// Nulling the field after removal marks that no error popup is open.
        /// </summary>
        void pageError_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError);
            pageError = null;
        }
        void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK);
            pageOK = null;
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press was handled, so the page stays; any
        /// open message popup is removed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {            
            try
            {
                if (pageError != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError);
                }
            }
            catch { }
            try
            {
                if (pageOK != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK);
                }
            }
            catch { }

            return true;
        }

        private void btnShow_Clicked(object sender, EventArgs e)
        {
            Cargar();
        }

        private void btnVeure_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The checkbox acts as a one-shot button: ClassId carries the document URL, and the box is
        /// unchecked again afterwards. That uncheck raises this event again, but the IsChecked test
        /// then skips the request.
        /// </summary>
        private void chk_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            if (chk.IsChecked==true)
            {
                string url = chk.ClassId.ToString();
                if (cWSValnoria.GetDocument(url))
                {
                    
                }
                else
                {
                    ShowWsResult();
                }

            }

            chk.IsChecked = false;

        }
    }
}
