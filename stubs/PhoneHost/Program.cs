// Stand-in for the phone: starts the app on the page its manifest names, runs the UI dispatcher,
// prints the screen after each command and takes typed touches from standard input.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using FeaturedWallpaper;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

public static class PhoneHost
{
    public static App Start()
    {
        var manifest = XElement.Load(typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml"));
        var startPage = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
        var app = new App();
        PhoneApplicationService.Current.Launch();
        app.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
        return app;
    }

    // One typed command; false when it quits the app.
    public static bool Do(App app, string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var page = (PhoneApplicationPage)app.RootFrame.Content;
        switch (words.FirstOrDefault())
        {
            case "tap":
                ((UIElement)page.FindName(words[1])).Tap();
                break;
            case "select":
                ((Selector)page.FindName(words[1])).SelectedIndex = int.Parse(words[2]);
                break;
            case "bar":
                ((ApplicationBarIconButton)page.ApplicationBar.Buttons[int.Parse(words[1]) - 1]).Tap();
                break;
            case "pinch":
                var v = words.Skip(1).Select(double.Parse).ToArray();
                Touch.Report(new TouchPoint(TouchAction.Down, v[0], v[1]), new TouchPoint(TouchAction.Down, v[2], v[3]));
                Touch.Report(new TouchPoint(TouchAction.Move, v[4], v[5]), new TouchPoint(TouchAction.Move, v[6], v[7]));
                break;
            case "back":
                if (!app.RootFrame.CanGoBack)
                    return false;
                app.RootFrame.GoBack();
                break;
            case "look":
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: tap NAME | select NAME INDEX | bar N | pinch X1 Y1 X2 Y2 X3 Y3 X4 Y4 | back | look | quit");
                break;
        }
        return true;
    }

    public static void Print(App app)
    {
        var page = (PhoneApplicationPage)app.RootFrame.Content;
        Console.WriteLine("== " + page.GetType().Name);
        Print(page, "");
        if (page.ApplicationBar?.IsVisible == true)
            Console.WriteLine("bar: " + string.Join(" | ", page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select((b, i) => (i + 1) + " " + b.Text)));
    }

    static void Print(FrameworkElement e, string indent)
    {
        string text = e switch
        {
            TextBlock t => t.Text,
            Button b => b.Content as string,
            ProgressBar p => p.IsIndeterminate ? "(busy)" : "",
            Image i => (i.Source as BitmapImage)?.UriSource + " " + i.ActualWidth + "x" + i.ActualHeight,
            Pivot p => "[" + string.Join(" | ", p.Kids.Cast<PivotItem>().Select(k => k.Header)) + "] selected " + p.SelectedIndex,
            Selector s => "[" + string.Join(" | ", s.ItemsSource?.Cast<object>() ?? []) + "] selected " + s.SelectedIndex,
            _ => null
        };
        if (e.Name != null || text != null)
        {
            Console.WriteLine(indent + e.Name + " " + e.GetType().Name + " " + e.Visibility + " " + text);
            indent += "  ";
        }
        // A pivot shows its selected item only.
        foreach (var kid in e is Pivot pivot ? e.Kids.Skip(pivot.SelectedIndex).Take(1) : e.Kids)
            Print(kid, indent);
    }

    static void Main()
    {
        var app = Start();
        for (string line = "look"; line != null; line = Console.ReadLine())
        {
            try
            {
                if (!Do(app, line))
                    break;
            }
            catch (Exception e) when (e is NullReferenceException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("no such element or number: " + line);
            }
            // Work queued after this 1.5 second window waits until the next command is typed,
            // whereas on the phone the UI thread keeps running it.
            Dispatcher.Run(() => false, 1500);
            Print(app);
        }
        PhoneApplicationService.Current.Close();
    }
}
