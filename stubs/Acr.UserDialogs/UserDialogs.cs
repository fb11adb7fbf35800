// Stand-in for Acr.UserDialogs (not served here): the loading overlay that the pages show around web-service calls.
// It keeps count of the overlays on screen; disposing one takes it away.
using System;
using System.Threading;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public interface IUserDialogs
    {
        IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        static int showing;

        /// <summary>Number of loading overlays on screen.</summary>
        public static int Showing => showing;

        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new Overlay(show);
        }

        class Overlay : IDisposable
        {
            int open;

            public Overlay(bool show)
            {
                if (show)
                {
                    open = 1;
                    Interlocked.Increment(ref showing);
                }
            }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref open, 0) == 1)
                    Interlocked.Decrement(ref showing);
            }
        }
    }
}
