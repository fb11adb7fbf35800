/*
 * Popup page that shows the given error text and raises OnBack when its close button is clicked;
 * the handler does not close the page itself.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Bellario.Messages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorPage : PopupPage
	{
		public event EventHandler OnBack;

		public ErrorPage(string strerror)
		{
			InitializeComponent();
			// This must run after InitializeComponent, which creates lblerror from the XAML.
			lblerror.Text = strerror;
		}

		private void btnClose_Clicked(object sender, EventArgs e)
		{
			// This forwards the button as the sender, and nothing happens when no handler is
			// subscribed.
			OnBack?.Invoke(sender, e);
		}
	}
}
