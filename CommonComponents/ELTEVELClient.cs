using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace VallaTor
{
    /// <summary>
    /// Pipe client of the USB server (USBServerInterface). It connects to the pipe named by
    /// ConnectionName, introduces itself with "Server:ClientHandle,Handle|" and ends each message
    /// with '|'. What is sent before the connection stands is kept and sent once it does.
    /// </summary>
    public class ELTEVELClient : IDisposable
    {
        public delegate void ErrorHandler(string message);
        public delegate void MessageReceivedHandler(string message);

        public event ErrorHandler ClientError;
        public event EventHandler Disconnected;
        public event MessageReceivedHandler MessageReceived;

        private readonly object _lock = new object();
        private readonly List<string> _pending = new List<string>();
        private NamedPipeClientStream _pipe;
        private bool _running;
        private readonly string _handle = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The name of the server's pipe.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// 32 hex digits that name this client to the server; replies addressed to it carry them.
        /// </summary>
        public string Handle
        {
            get { return _handle; }
        }

        public bool ConnectionToServer { get; private set; }

        /// <summary>
        /// Connects in the background, trying again until the server answers or StopService is
        /// called.
        /// </summary>
        public void StartService()
        {
            lock (_lock)
            {
                if (_running)
                    return;
                _running = true;
            }
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Closes the pipe; ConnectionToServer is false when this returns.
        /// </summary>
        public void StopService()
        {
            NamedPipeClientStream pipe;
            lock (_lock)
            {
                _running = false;
                if (ConnectionToServer)
                    Write("Server:Disconnect," + Handle);
                ConnectionToServer = false;
                pipe = _pipe;
                _pipe = null;
            }
            if (pipe != null)
                pipe.Dispose();
        }

        public void SendMsg(string msg)
        {
            lock (_lock)
            {
                if (ConnectionToServer)
                    Write(msg);
                else
                    _pending.Add(msg);
            }
        }

        public void RequestResponse(string response)
        {
            SendMsg("Server:ResponseRequest," + response);
        }

        public void Dispose()
        {
            StopService();
        }

        private void Run()
        {
            NamedPipeClientStream pipe = null;
            while (pipe == null)
            {
                lock (_lock)
                {
                    if (!_running)
                        return;
                }
                NamedPipeClientStream attempt = new NamedPipeClientStream(".", ConnectionName, PipeDirection.InOut);
                try
                {
                    attempt.Connect(500);
                    pipe = attempt;
                }
                catch (Exception)
                {
                    attempt.Dispose();
                    Thread.Sleep(500);
                }
            }

            lock (_lock)
            {
                if (!_running)
                {
                    pipe.Dispose();
                    return;
                }
                _pipe = pipe;
                ConnectionToServer = true;
                Write("Server:ClientHandle," + Handle);
                foreach (string msg in _pending)
                    Write(msg);
                _pending.Clear();
            }

            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (MessageReceived != null)
                        MessageReceived(Encoding.ASCII.GetString(buffer, 0, read));
                }
            }
            catch (Exception ex)
            {
                if (_pipe == pipe && ClientError != null)
                    ClientError(ex.Message);
            }

            lock (_lock)
            {
                // A StopService before this has already let the pipe go.
                if (_pipe == pipe)
                {
                    _pipe = null;
                    ConnectionToServer = false;
                    _running = false;
                }
            }
            pipe.Dispose();
            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes one message ended by '|'; called with _lock held.
        /// </summary>
        private void Write(string msg)
        {
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(msg + "|");
                _pipe.Write(data, 0, data.Length);
                _pipe.Flush();
            }
            catch (Exception ex)
            {
                if (ClientError != null)
                    ClientError(ex.Message);
            }
        }
    }
}
