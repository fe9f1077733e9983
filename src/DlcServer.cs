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
                }
            }
        }

        private void answer(HttpListenerContext context)
        {
            string name = context.Request.Url.AbsolutePath.Substring(1);
            string path = Path.Combine(_contentFolder, name);
            using (HttpListenerResponse response = context.Response)
            {
                if (!File.Exists(path))
                {
                    response.StatusCode = 404;
                    OnWarning("Not found: " + name, null);
                    return;
                }

                byte[] bytes = File.ReadAllBytes(path);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                OnInformation("Downloaded " + name, null);
            }
        }
    }
}
