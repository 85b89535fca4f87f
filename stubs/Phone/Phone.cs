// Stand-in for the phone runtime's pages, navigation, pivot, application service and app bar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Carries no Uri or Content, which the Silverlight NavigationEventArgs has.
    /// </summary>
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool CanGoBack => frame.CanGoBack;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public bool CanGoBack => backStack.Count > 0;

        // Creates the page whose view the URI names, with the query string in its NavigationContext.
        public bool Navigate(Uri source)
        {
            // The new page is built and shown before this returns, while Silverlight navigation
            // completes asynchronously.
            var parts = source.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            var view = Xaml.Read(assembly, parts[0]);
            if (view == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType((string)view.Attribute(Xaml.X + "Class")));
            page.NavigationService = new NavigationService(this);
            foreach (var pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(q => q.Split('=')))
                page.NavigationContext.QueryString[pair[0]] = pair[1];
            Show(page, false);
            return true;
        }

        public void GoBack() => Show(backStack.Pop(), true);

        void Show(PhoneApplicationPage page, bool back)
        {
            var left = Content as PhoneApplicationPage;
            var e = new NavigationEventArgs();
            left?.OnNavigatedFrom(e);
            // Only a page left by going back is unloaded. A page pushed on the back stack gets no
            // Unloaded here, though in the phone runtime it leaves the visual tree and is unloaded
            // too.
            if (back)
                left.RaiseLoaded(false);
            else if (left != null)
                backStack.Push(left);
            Content = page;
            page.OnNavigatedTo(e);
            page.RaiseLoaded(true);
            Navigated?.Invoke(this, e);
        }
    }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class Pivot : Selector
    {
        public Pivot() { SelectedIndex = 0; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        // The phone starts the app, and closes it when Back leaves the first page.
        public void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        public void Close() => Closing?.Invoke(this, new ClosingEventArgs());

        // The Start key sends the app to the background, leaving its page; coming back shows that page again.
        public void Deactivate()
        {
            Shown.OnNavigatedFrom(new NavigationEventArgs());
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        public void Activate()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
            Shown.OnNavigatedTo(new NavigationEventArgs());
        }

        static Microsoft.Phone.Controls.PhoneApplicationPage Shown =>
            (Microsoft.Phone.Controls.PhoneApplicationPage)((ContentControl)Application.Current.RootVisual).Content;
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Defaults to false here, while in the phone runtime IsMenuEnabled defaults to true.
        /// </summary>
        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public event EventHandler Click;

        public void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }
}
