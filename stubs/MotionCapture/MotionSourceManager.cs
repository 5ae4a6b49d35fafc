// Stand-in for the motion-capture plug-in's MotionSourceManager: receives the MS data broadcast
// over TCP (connecting to server_ip:server_port) or UDP (bound to client_ip:client_port) and
// keeps the actor names of the latest frame. A frame is a line of text: the names, split by ','.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class MotionSourceManager : MonoBehaviour
{
    public static MotionSourceManager Instance;

    public string server_ip;
    public string server_port;
    public string client_ip;
    public string client_port;

    Socket socket;
    string[] actorNames;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// 1 when connected, -2 when already connected, -1 on failure.
    /// </summary>
    public int Connect(SocketType socketType)
    {
        if (socket != null)
        {
            return -2;
        }
        try
        {
            if (socketType == SocketType.TCP)
            {
                socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(IPAddress.Parse(server_ip), int.Parse(server_port));
            }
            else
            {
                socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(client_ip), int.Parse(client_port)));
            }
        }
        catch (Exception e)
        {
            Debug.LogError("MS连接失败:" + e.Message);
            socket?.Close();
            socket = null;
            return -1;
        }
        var receiveThread = new Thread(Receive);
        receiveThread.IsBackground = true;
        receiveThread.Start(socket);
        return 1;
    }

    /// <summary>
    /// Frames may arrive split across reads or several in one; the last whole line counts.
    /// When a TCP server closes the connection, Connect can be called again.
    /// </summary>
    void Receive(object state)
    {
        var current = (Socket)state;
        var decoder = Encoding.UTF8.GetDecoder();
        var pending = new StringBuilder();
        var bytes = new byte[4096];
        var chars = new char[4096];
        try
        {
            int count;
            while ((count = current.Receive(bytes)) > 0)
            {
                pending.Append(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));
                string text = pending.ToString();
                int end = text.LastIndexOf('\n');
                if (end >= 0)
                {
                    string[] lines = text.Substring(0, end).Split('\n');
                    actorNames = lines[lines.Length - 1].Trim().Split(',');
                    pending.Remove(0, end + 1);
                }
            }
        }
        catch (SocketException e)
        {
            Debug.LogError("MS接收数据错误:" + e.Message);
        }
        socket = null;
    }

    public string[] GetActorNameList()
    {
        return actorNames;
    }
}
