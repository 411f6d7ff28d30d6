// Stand-in for the EzSockets library (not served here): a TCP listener on all interfaces whose
// connections read messages, each framed by a 4-byte little-endian length prefix, and hand them to the
// handlers of an EzEventsListener. Written from the app's calls. The app only receives, so there is no
// send side: OnMessageSendHandler can be set but nothing calls it.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace EzSockets
{
    /// <summary>A handler's answer to an exception. Ignore skips the message whose handler failed and goes on
    /// reading; ForceExit closes the connection. A failure of the connection itself always closes it.</summary>
    public enum ExceptionHandlerResponse { Ignore, ForceExit }

    public interface IEzEventsListener
    {
        void OnNewConnection(EzSocket socket);
        void OnConnectionClosed(EzSocket socket);
        void OnMessageRead(EzSocket socket, byte[] data);
        ExceptionHandlerResponse OnException(EzSocket socket, Exception exception);
    }

    public class EzEventsListener : IEzEventsListener
    {
        public Action<EzSocket> OnNewConnectionHandler { get; set; }
        public Action<EzSocket> OnConnectionClosedHandler { get; set; }
        public Action<EzSocket, byte[]> OnMessageReadHandler { get; set; }
        public Action<EzSocket, byte[]> OnMessageSendHandler { get; set; }
        public Func<EzSocket, Exception, ExceptionHandlerResponse> OnExceptionHandler { get; set; }

        public void OnNewConnection(EzSocket socket) { OnNewConnectionHandler?.Invoke(socket); }
        public void OnConnectionClosed(EzSocket socket) { OnConnectionClosedHandler?.Invoke(socket); }
        public void OnMessageRead(EzSocket socket, byte[] data) { OnMessageReadHandler?.Invoke(socket, data); }

        public ExceptionHandlerResponse OnException(EzSocket socket, Exception exception)
        {
            return OnExceptionHandler?.Invoke(socket, exception) ?? ExceptionHandlerResponse.ForceExit;
        }
    }

    public class EzSocket
    {
        /// <summary>Largest message length accepted; a longer (or negative) length prefix fails the connection.</summary>
        public static int MaxMessageSize = 1024 * 1024;

        private readonly TcpClient client;
        private readonly IEzEventsListener events;

        internal EzSocket(TcpClient client, IEzEventsListener events)
        {
            this.client = client;
            this.events = events;
        }

        /// <summary>Reads messages on a background thread until the peer closes or a failure ends the connection.</summary>
        public void StartReadingMessages()
        {
            new Thread(ReadMessages) { IsBackground = true }.Start();
        }

        private void ReadMessages()
        {
            NetworkStream stream = client.GetStream();
            byte[] prefix = new byte[4];
            try
            {
                while (stream.ReadAtLeast(prefix, 4, false) == 4)
                {
                    int length = BinaryPrimitives.ReadInt32LittleEndian(prefix);
                    if (length < 0 || length > MaxMessageSize)
                        throw new InvalidDataException("Message of " + length + " bytes refused (MaxMessageSize " + MaxMessageSize + ").");
                    byte[] data = new byte[length];
                    stream.ReadExactly(data);
                    try
                    {
                        events.OnMessageRead(this, data);
                    }
                    catch (Exception ex)
                    {
                        if (events.OnException(this, ex) == ExceptionHandlerResponse.ForceExit) break;
                    }
                }
            }
            catch (Exception ex)
            {
                events.OnException(this, ex);
            }
            client.Close();
            events.OnConnectionClosed(this);
        }
    }

    public class EzSocketListener
    {
        private readonly IEzEventsListener events;

        public EzSocketListener() : this(new EzEventsListener()) { }

        public EzSocketListener(IEzEventsListener events)
        {
            this.events = events;
        }

        /// <summary>Accepts connections on the port on all interfaces until that fails; the failure goes to
        /// OnException without a socket.</summary>
        public async Task ListenAsync(int port)
        {
            TcpListener listener = TcpListener.Create(port);
            try
            {
                listener.Start();
                while (true)
                    events.OnNewConnection(new EzSocket(await listener.AcceptTcpClientAsync().ConfigureAwait(false), events));
            }
            catch (Exception ex)
            {
                events.OnException(null, ex);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
