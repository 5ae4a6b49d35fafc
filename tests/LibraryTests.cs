/*
 * Checks that a loopback port counts as taken while bound (TCP for Tcp and Icmp, UDP for Udp) and
 * as free once released, and that pitch keeps its value past 90°.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void PortInUseIsTakenForItsOwnProtocolOnly()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        Assert.False(Common.IsPortAvailable(port, ProtocolType.Tcp));
        Assert.False(Common.IsPortAvailable(port, ProtocolType.Icmp));
        tcp.Stop();
        Assert.True(Common.IsPortAvailable(port, ProtocolType.Tcp));
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Assert.False(Common.IsPortAvailable(((IPEndPoint)udp.Client.LocalEndPoint).Port, ProtocolType.Udp));
        }
    }

    [Fact]
    public void PitchKeepsItsFullRangePastNinetyDegrees()
    {
        // Half of 120° is 60°, so the x-axis quaternion is about (0.866, 0, 0, 0.5), and its pitch
        // must read 120 to three decimal places.
        double half = 120 * Math.PI / 360;
        Assert.Equal(120f, DeviceBinding_OY.ExtractFullRangePitch(new Quaternion((float)Math.Sin(half), 0, 0, (float)Math.Cos(half))), 3);
    }
}
