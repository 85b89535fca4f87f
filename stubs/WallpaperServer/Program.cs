// Stand-in for the wallpaper server: serves the files of its data folder on 127.0.0.1.
// Usage: WallpaperServer [port], 8080 by default; the app's base address is then http://127.0.0.1:PORT/orion/.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

public static class WallpaperServer
{
    public static HttpListener Start(int port)
    {
        var root = Path.Combine(AppContext.BaseDirectory, "data");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (path.StartsWith(root) && File.Exists(path))
                {
                    var data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
        return listener;
    }

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        Start(port);
        Console.WriteLine("Serving on http://127.0.0.1:" + port + "/orion/ (Ctrl+C stops)");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }
}
