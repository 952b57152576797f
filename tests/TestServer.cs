/*
 * Serves HTTP on a free loopback port: a background loop takes each request, records its method
 * and path in Requests, and writes back whatever the reply callback returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// An HTTP server on 127.0.0.1 for the tests: reply(path, body) gives the answer's bytes, or null
/// for a request that is never answered.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public readonly string Url;
    public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

    public TestServer(Func<string, byte[], byte[]> reply)
    {
        // Port 0 lets the OS choose a free port; the probe is stopped so the HttpListener can bind
        // that number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                // Dispose closes the listener, which makes this wait throw and ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // The path loses its leading slash, so "/a/b" is recorded and passed to reply as
                // "a/b".
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                Requests.Enqueue(context.Request.HttpMethod + " " + path);
                var answer = reply(path, body.ToArray());
                if (answer == null) continue;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();
}
