/*
 * A popup page that collects a recovery type, a document origin, a document number, a phone number
 * and a birth date, and sends them to cWSValnoria.CustomerCredentials. The validate handler
 * requires every input to be non-empty. It makes the call under a loading mask, then shows a
 * result popup chosen by the service's returned message type. The shown popup is held in one of
 * two fields so that back handlers can remove it. The owner listens to OnBackButton to close this
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverKeys : PopupPage
    {
        /// <summary>
        /// Holds the result popup currently shown. It is set when the popup is pushed, cleared when
        /// the popup raises OnBack, and checked by OnBackButtonPressed.
        /// </summary>
        private Bellario.Messages.OkPage pageOK;
        private Bellario.Messages.ErrorPage pageError;

        /// <summary>
        /// Raised with null arguments whenever the owner should close this page: on a successful
        /// call, on dismissing the OK popup, on close and on hardware back.
        /// </summary>
        public event EventHandler OnBackButton;
        /// <summary>
        /// ToString returns Descripcio so the picker shows the localized text, while Codi is the
        /// code sent to the service.
        /// </summary>
        public class TipoRecuperaciones
        {
            public string Descripcio { get; set; }
            public string Codi { get; set; }
            public override string ToString()
            {
                return Descripcio;
            }

        }
        public class OrigenesDocumento
        {
            public string Descripcio { get; set; }
            public string Codi { get; set; }
            public override string ToString()
            {
                return Descripcio;
            }

        }


        public IList<TipoRecuperaciones> TipoRecuperacion { get; private set; }
        public IList<OrigenesDocumento> Origen { get; private set; }


        public RecoverKeys()
        {
            InitializeComponent();

            // List order matters, because the pickers' SelectedIndex indexes these lists directly
            // in btnValidar_Clicked.
            TipoRecuperacion = new List<TipoRecuperaciones>();
            TipoRecuperacion.Add(new TipoRecuperaciones() { Codi = "E", Descripcio = Clases.Config.GetLang("ecorreu") });
            Origen = new List<OrigenesDocumento>();
            Origen.Add(new OrigenesDocumento() { Codi = "I", Descripcio = Clases.Config.GetLang("identi") });
            Origen.Add(new OrigenesDocumento() { Codi = "O", Descripcio = Clases.Config.GetLang("nif") });
            Origen.Add(new OrigenesDocumento() { Codi = "P", Descripcio = Clases.Config.GetLang("passport") });
           
            BindingContext = this;

            lstTipoRecover.SelectedIndex = 0;
            // Index 1 preselects the entry with Codi "O".
            lstOrigen.SelectedIndex = 1;
            lbllogin.Text = Clases.Config.nomapp + "\n" + Clases.Config.GetLang("soli");
            txtphone.Placeholder = "";
            txtactivationcode.Placeholder = "";
            lblDataNa.Text = Clases.Config.GetLang("fecna");
            txtDate.Format = Clases.Config.DateFormat;
            
        }

        private async void btnValidar_Clicked(object sender, EventArgs e)
        {
            int idxTipo = lstTipoRecover.SelectedIndex;
            int idxOri = lstOrigen.SelectedIndex;
            // Always sent in this fixed format, independent of the display DateFormat; for
            // example, 5 March 1990 becomes "1990-03-05".
            string sdate = txtDate.Date.ToString("yyyy-MM-dd");
            string nif = txtactivationcode.Text;
            string phonenumber= txtphone.Text;
            string stipo = "";
            string sori = "";
            if (nif == null) nif = "";
            if (phonenumber == null) phonenumber = "";

            bool minvalues = false;
            // A whitespace-only document number or phone fails the Trim check. In that case
            // minvalues stays false and the handler returns without showing any message.
            if (idxTipo != -1 && idxOri != -1 &&  sdate != "" && ((nif.Trim() != "") && phonenumber.Trim() != "")) {
                minvalues = true;
                 stipo = TipoRecuperacion[idxTipo].Codi;
                 sori = Origen[idxOri].Codi;
            }


            if (minvalues)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("", null, null, true, Acr.UserDialogs.MaskType.Black))
                {
                    await Task.Delay(1000);
                    // Passes the untrimmed Text values, which are known to be non-null here
                    // because minvalues required them to be non-empty.
                    if (cWSValnoria.CustomerCredentials(stipo,txtphone.Text,sori,txtactivationcode.Text,sdate))
                    {
                        // On success the owner is told to close before the result popup below is
                        // pushed.
                        OnBackButton?.Invoke(this, null);
                    }
                        

                }
                // Runs after the loading mask is disposed, whether or not the call succeeded, and
                // reads the message type left by that call.
                ShowWsResult();

            }
        }

        void ShowWsResult()
        {
            // 0 shows plain info, 1 an error, and 2 info with the happy flag set; any other value
            // shows nothing.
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
        /// <summary>
        /// Dismissing the OK popup also closes this page, whereas dismissing the error popup leaves
        /// it open so the user can retry.
        /// </summary>
        private void pageOK_OnBack(object sender, EventArgs e)
        {
            if (pageOK != null)
            {

                PopupNavigation.Instance.RemovePageAsync(pageOK, true);

            }
            pageOK = null;
            OnBackButton?.Invoke(this, null);
        }
        private void pageError_OnBack(object sender, EventArgs e)
        {
            if (pageError != null)
            {
                PopupNavigation.Instance.RemovePageAsync(pageError, true);
            }
            pageError = null;

        }

        /// <summary>
        /// Returning true suppresses the platform's default back handling, leaving closing to the
        /// OnBackButton subscriber. Each removal sits in its own try block so that a failed removal
        /// does not stop the event from being raised.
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
                    OnBackButton?.Invoke(this, null);

                }

            }
            catch { }
            OnBackButton?.Invoke(this, null);
            return true;
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                OnBackButton?.Invoke(this, null);

            }
            catch { }
        }
    }
}
