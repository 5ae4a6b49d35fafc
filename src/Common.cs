/*
 * Static networking helpers with no shared state. GetLocalIP scans the network interfaces that are
 * up for the first IPv4 address whose text contains a filter. IsValidIpAddress and IsValidPort
 * check text typed by the user. IsPortAvailable checks a port number against the machine's current
 * TCP or UDP table, and BigSmallConvert reverses the order of the two-character pairs in a string.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public class Common
{
    //返回本机IP IP地址的规则是：返回第一个通过条件的IP，通过条件是：操作状态为UP，地址族为InterNetwork，且包含filter
    public static string GetLocalIP(string filter)
    {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();//NetworkInterface提供网络接口(网络适配器)的配置和统计信息（类似NIC）
        foreach (NetworkInterface networkInterface in networkInterfaces)
        {
            //Operational status of the network connection：UP 表示已连接
            if (networkInterface.OperationalStatus == OperationalStatus.Up)
            {
                IPInterfaceProperties ip = networkInterface.GetIPProperties();
                foreach (UnicastIPAddressInformation ipInfo in ip.UnicastAddresses)//如果是一个网卡有多个IP  
                {
                    //仅限InterNetwork的IP V4
                    if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (ipInfo.Address.ToString().Contains(filter))
                        {
                            return ipInfo.Address.ToString();
                        }
                    }
                }
            }
        }
        // Returned when no address passes, so a caller always gets an address string back.
        return "127.0.0.1";
    }
    public static bool IsValidIpAddress(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            return false;
        }

        IPAddress address;
        // TryParse accepts IPv6 text as well as IPv4.
        return IPAddress.TryParse(ipAddress, out address);
    }

    public static bool IsValidPort(string portString)
    {
        if (string.IsNullOrWhiteSpace(portString))
        {
            return false;
        }

        int port;
        if (int.TryParse(portString, out port))
        {
            // Port 0 and anything above 65535 are rejected; int.TryParse also allows surrounding
            // whitespace and a leading sign, so " +80" passes as 80.
            return port >= 1 && port <= 65535;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only port numbers are compared, whatever the local address, and only against a snapshot of
    /// the system table; any protocol other than Tcp or Udp returns false.
    /// </summary>
    public static bool IsPortAvailable(int port, ProtocolType protocol)
    {
        IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
        if (protocol == ProtocolType.Tcp)
        {
            // 检查TCP链接
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation connInfo in tcpConnInfoArray)
            {
                if (connInfo.LocalEndPoint.Port == port)
                {
                    return false;
                }
            }

            IPEndPoint[] tcpListenersArray = ipGlobalProperties.GetActiveTcpListeners();
            foreach (IPEndPoint listener in tcpListenersArray)
            {
                if (listener.Port == port)
                {
                    return false;
                }
            }
        }
        else if (protocol == ProtocolType.Udp)
        {
            // 检查UDP监听器
            IPEndPoint[] udpListenersArray = ipGlobalProperties.GetActiveUdpListeners();
            foreach (IPEndPoint listener in udpListenersArray)
            {
                if (listener.Port == port)
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    public static string BigSmallConvert(string originStr)
    {
        // Example: "A1B2C3" is rebuilt from its end as "C3B2A1"; odd-length input is returned as
        // it is, and an empty string returns null because the loop never runs.
        if (originStr.Length % 2 == 0)
        {
            string resultStr = null;
            for (int i = originStr.Length - 2; i >= 0; i = i - 2)
            {
                resultStr += originStr.Substring(i, 2);
            }
            return resultStr;
        }
        else
        {
            return originStr;
        }
    }
}
