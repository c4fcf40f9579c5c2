using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Line-based TCP connection to one endpoint: either a listener that waits for the front end to
/// connect, or a client that connects on its first write. One instance per endpoint.
/// </summary>
public class SocketProxy : IDisposable
{
    /// <summary>
    /// Where a hardware scan sends its output lines; null when nobody listens.
    /// </summary>
    public static IPEndPoint CURRENT_HW_SCAN_ENDPOINT;

    private static readonly Dictionary<string, SocketProxy> instances = new Dictionary<string, SocketProxy>();

    private readonly IPEndPoint endPoint;
    private readonly object connectionLock = new object();
    private TcpListener listener;
    private TcpClient client;
    private StreamReader reader;
    private StreamWriter writer;

    /// <summary>
    /// Raised by ServerStart once a client is connected.
    /// </summary>
    public event EventHandler ServerConnected;

    /// <summary>
    /// Raised by ServerStart when waiting for a client fails.
    /// </summary>
    public event EventHandler ConnectionError;

    private SocketProxy(IPEndPoint endPoint)
    {
        this.endPoint = endPoint;
    }

    public static SocketProxy getInstance(IPEndPoint endPoint)
    {
        lock (instances)
        {
            SocketProxy proxy;
            if (!instances.TryGetValue(endPoint.ToString(), out proxy))
            {
                proxy = new SocketProxy(endPoint);
                instances[endPoint.ToString()] = proxy;
            }
            return proxy;
        }
    }

    /// <summary>
    /// Starts listening on the endpoint and returns the port in use, the one the system chose when
    /// the endpoint's port is 0.
    /// </summary>
    public int StartTCPListener()
    {
        listener = new TcpListener(endPoint);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Blocks until a client connects, then raises ServerConnected; raises ConnectionError if
    /// waiting fails. With stopListening the listener accepts no further client.
    /// </summary>
    public void ServerStart(bool stopListening)
    {
        try
        {
            TcpClient accepted = listener.AcceptTcpClient();
            if (stopListening)
            {
                listener.Stop();
            }
            Attach(accepted);
        }
        catch (Exception e)
        {
            ErrorHandler.getInstance().Handle(e);
            EventHandler error = ConnectionError;
            if (error != null)
            {
                error(this, EventArgs.Empty);
            }
            return;
        }

        EventHandler connected = ServerConnected;
        if (connected != null)
        {
            connected(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Blocks for the next line from the peer; null once the connection is closed.
    /// </summary>
    public string ReadLine()
    {
        StreamReader current = reader;
        return current == null ? null : current.ReadLine();
    }

    /// <summary>
    /// Sends one line; connects to the endpoint first when not yet connected.
    /// </summary>
    public void WriteLine(string line)
    {
        lock (connectionLock)
        {
            if (writer == null)
            {
                TcpClient connection = new TcpClient();
                connection.Connect(endPoint);
                Attach(connection);
            }
            writer.WriteLine(line);
        }
    }

    /// <summary>
    /// Closes the connection to the peer; a listener keeps listening.
    /// </summary>
    public void ClientClose()
    {
        lock (connectionLock)
        {
            if (client != null)
            {
                client.Close();
            }
            client = null;
            reader = null;
            writer = null;
        }
    }

    public void Dispose()
    {
        ClientClose();
        if (listener != null)
        {
            listener.Stop();
            listener = null;
        }
        lock (instances)
        {
            SocketProxy proxy;
            if (instances.TryGetValue(endPoint.ToString(), out proxy) && proxy == this)
            {
                instances.Remove(endPoint.ToString());
            }
        }
    }

    private void Attach(TcpClient connection)
    {
        lock (connectionLock)
        {
            client = connection;
            NetworkStream stream = connection.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.AutoFlush = true;
        }
    }
}
