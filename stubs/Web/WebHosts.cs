// Stand-in for the two web hosts the game calls: the time server (its time script answers the current
// UTC time in whole seconds since 1970, as ServerTiming parses it) and the page the network and country
// tests read (any other path: a page whose start holds the marker they look for). It serves plain http on
// a free port of this machine; point WWW.redirectHost at the address Start returns.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class WebHosts
{
    static string address;

    /// <summary>Starts serving once per process and returns "127.0.0.1:port".</summary>
    public static string Start()
    {
        if (address != null) return address;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + host + "/");
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                string body = c.Request.Url.AbsolutePath.EndsWith("servertimeSR.php")
                    ? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
                    : "<!doctype html><html itemscope=\"\" itemtype=\"http://schema.org/WebPage\" lang=\"en\"><head></head><body></body></html>";
                c.Response.Close(Encoding.UTF8.GetBytes(body), false);
            }
        });
        return address = host;
    }
}
