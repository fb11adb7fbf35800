// Stand-in for Rg.Plugins.Popup (not served here): popup pages kept on a stack above the current page.
// Pushing a popup shows it (it appears), removing it takes it away (it disappears); the stack is what is on screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;

    /// <summary>
    /// This class only holds its settings and nothing here plays them, unlike Rg.Plugins.Popup,
    /// which scales and moves the popup with them.
    /// </summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Exceptions
{
    public class RGPageInvalidException : Exception
    {
        public RGPageInvalidException(string message) : base(message)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupLayer();

        class PopupLayer : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (stack) return stack.ToArray(); }
            }

            /// <summary>
            /// The animate argument is ignored: the popup appears at once and the task is already
            /// complete, whereas Rg.Plugins.Popup plays the popup's animation first.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (stack.Contains(page))
                        return Task.FromException(new RGPageInvalidException("The page has been pushed already"));
                    stack.Add(page);
                }
                ((IPageController)page).SendAppearing();
                return Task.CompletedTask;
            }

            /// <summary>
            /// The animate argument is ignored here too, so the popup disappears at once with no
            /// closing animation.
            /// </summary>
            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (!stack.Remove(page))
                        return Task.FromException(new RGPageInvalidException("The page has not been pushed yet or has been removed already"));
                }
                ((IPageController)page).SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}

// The app imports these two namespaces without using anything in them.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class PopupExtensions
    {
    }
}

namespace Rg.Plugins.Popup.Interfaces.Xaml
{
    internal interface IPopupXaml
    {
    }
}
