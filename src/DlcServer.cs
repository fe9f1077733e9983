using System;
using System.IO;
using System.Net;
using System.Threading;

namespace DlcServer
{
    public delegate void MessageHandler(string message, Exception exception);

    public class DlcServer
    {
        public MessageHandler OnInformation;
        public MessageHandler OnWarning;
        public MessageHandler OnError;

        private HttpListener _listener = new HttpListener();
        private Thread _thread;
        private string _contentFolder;

        public void Start(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            // A service's current directory is the system's, so the default folder is the one beside the exe.
            string exeFolder = Path.GetDirectoryName(typeof(DlcServer).Assembly.Location);
            _contentFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(exeFolder, "Content"));
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            OnInformation("Listening at " + prefix + ", serving " + _contentFolder, null);
            _thread = new Thread(serve);
            _thread.Start();
        }

        public void Stop()
        {
            // Stop first: Mono's Close alone leaves IsListening set, which serve reads to end quietly.
            _listener.Stop();
            _listener.Close();
            _thread.Join();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                try
                {
                    answer(context);
                }
                catch (Exception exception)
                {
                    OnError("Could not answer " + context.Request.Url, exception);
                    context.Response.Abort();
                }
            }
        }

        private void answer(HttpListenerContext context)
        {
            string name = context.Request.Url.AbsolutePath.Substring(1);
            string path = Path.Combine(_contentFolder, name);
            HttpListenerResponse response = context.Response;
            // Mono's Abort sends the status set so far, so a failure before the file is read answers 500.
            response.StatusCode = 500;
            bool found = File.Exists(path);
            byte[] content = found ? File.ReadAllBytes(path) : new byte[0];
            response.StatusCode = found ? 200 : 404;
            // Closed, never disposed: Mono's Dispose closes the connection again, even after Close, and
            // breaks the next keep-alive request on it.
            response.Close(content, false);
            if (found)
                OnInformation("Downloaded " + name, null);
            else
                OnWarning("Not found: " + name, null);
        }
    }
}
