// Stand-in for the Windows Phone 7 Silverlight runtime: the application, elements, message box and
// the XAML loading that the app's views and code-behind use. Nothing is rendered.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        internal void OnUnhandledException(Exception e)
        {
            // Prints every exception before raising the event, and the args have no Handled flag,
            // unlike the Silverlight ApplicationUnhandledExceptionEventArgs.
            Console.WriteLine("Unhandled: " + e);
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(e));
        }

        // Reads the view that "/Assembly;component/View.xaml" names and builds it onto component.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            Xaml.Fill(component, Xaml.Read(Assembly.Load(parts[0]), parts[1]), component);
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public enum Visibility { Visible, Collapsed }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<Input.ManipulationCompletedEventArgs> ManipulationCompleted;

        // A finger lifted without a flick.
        public virtual void Tap() => ManipulationCompleted?.Invoke(this, new Input.ManipulationCompletedEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        internal Action<object> followDataContext;
        object dataContext;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public List<FrameworkElement> Kids { get; } = new List<FrameworkElement>();
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public object DataContext
        {
            get => dataContext;
            // Reaches no child elements: only this element's own {Binding} attribute follows the
            // value, while in Silverlight the DataContext is inherited down the tree.
            set { dataContext = value; followDataContext?.Invoke(value); }
        }

        public object FindName(string name) => names.GetValueOrDefault(name);

        internal void Register(string name, object element) => names[name] = element;

        internal void RaiseLoaded(bool loaded)
        {
            (loaded ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs());
            foreach (var kid in Kids)
                kid.RaiseLoaded(loaded);
        }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception e) { ErrorException = e; }
        public Exception ErrorException { get; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// Has no OKCancel, and MessageBoxResult has no Cancel, Yes or No, which the Silverlight enums
    /// have.
    /// </summary>
    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { None, OK }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string text) => Show(text, string.Empty, MessageBoxButton.OK);

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            // Prints the text and returns OK at once, whereas the phone shows a dialog and waits
            // until it is dismissed.
            Console.WriteLine("[MessageBox] " + caption + " " + text);
            return MessageBoxResult.OK;
        }
    }

    // Builds a view: elements by xmlns and name, attributes, property elements, content and handlers.
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Read(Assembly assembly, string view)
        {
            using var stream = assembly.GetManifestResourceStream(view.TrimStart('/'));
            return stream == null ? null : XElement.Load(stream);
        }

        internal static void Fill(object o, XElement e, object root)
        {
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class"))
            {
                var name = a.Name == X + "Name" ? "Name" : a.Name.LocalName;
                var ev = o.GetType().GetEvent(name);
                var p = o.GetType().GetProperty(name);
                if (name == "Name")
                    (root as FrameworkElement)?.Register(a.Value, o);
                // Event attributes name a method on root. The only markup extension followed is a
                // bare {Binding}, so any other braced value is converted as plain text, where a
                // XAML parser would evaluate it.
                if (ev != null)
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root, a.Value));
                else if (a.Value == "{Binding}")
                    ((FrameworkElement)o).followDataContext = v => p.SetValue(o, v);
                else
                    p?.SetValue(o, Convert(a.Value, p.PropertyType)); // attached and layout properties are not kept
            }
            foreach (var c in e.Elements())
            {
                var dot = c.Name.LocalName.IndexOf('.');
                if (dot < 0)
                    Add(o, null, Create(c, root));
                else if (o.GetType().GetProperty(c.Name.LocalName.Substring(dot + 1)) is PropertyInfo p)
                    foreach (var cc in c.Elements())
                        Add(o, p, Create(cc, root));
            }
        }

        static object Create(XElement e, object root)
        {
            var ns = e.Name.NamespaceName;
            ns = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns + "." + e.Name.LocalName)).First(t => t != null);
            var o = Activator.CreateInstance(type);
            Fill(o, e, root);
            return o;
        }

        static void Add(object o, PropertyInfo p, object child)
        {
            if (p == null && o is FrameworkElement parent)
                parent.Kids.Add((FrameworkElement)child);
            else if ((p ??= o.GetType().GetProperty("Buttons")).GetValue(o) is IList list)
                list.Add(child);
            else
                p.SetValue(o, child);
        }

        static object Convert(string value, Type type) =>
            type.IsEnum ? Enum.Parse(type, value)
            : type == typeof(Uri) ? new Uri(value, UriKind.RelativeOrAbsolute)
            : type == typeof(object) ? value
            : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;

    // The one UI thread: work is queued here and run by whoever runs the dispatcher (the host, a test).
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a) => queue.Add(a);

        public void BeginInvoke(Delegate d, params object[] args) => queue.Add(() => d.DynamicInvoke(args));

        // Runs queued work until the condition holds (true) or the time is up (false).
        public static bool Run(Func<bool> until, int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until())
            {
                var left = end - DateTime.Now;
                if (left <= TimeSpan.Zero)
                    return false;
                if (queue.TryTake(out var work, left))
                {
                    try { work(); }
                    catch (Exception e) { Application.Current?.OnUnhandledException(e); }
                }
            }
            return true;
        }
    }
}
