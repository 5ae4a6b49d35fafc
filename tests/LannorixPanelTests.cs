/*
 * xUnit tests that build the Lannorix panel and act as the user through command lines such as
 * "click socketConnectBtn". They then check the tip shown, the connect button's label, the port's
 * open state and the bytes a plugged controller received. Each test opens its own ports or
 * loopback listeners, and the commands within a test run in order.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

public class LannorixPanelTests : PanelTest<UIManager_Lannorix>
{
    public LannorixPanelTests() : base(Scenes.BuildLannorix())
    {
    }

    [Fact]
    public void MsOverTcpConnectsAfterTheFieldChecks()
    {
        Assert.Equal("请输入ip和端口号", Tip("click socketConnectBtn"));
        // A listener that is started and then stopped at once leaves a loopback port with nothing
        // listening, so the later TCP connect to it is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        Do("type serverIpInputField abc", "type serverPortInputField " + ((IPEndPoint)closed.LocalEndpoint).Port);
        closed.Stop();
        // "abc" is not an IP address, so the expected tip comes from the field check rather than
        // from a failed connect.
        Assert.Equal("请输入正确的ip和端口号", Tip("click socketConnectBtn"));
        Do("type serverIpInputField 127.0.0.1");
        Assert.Equal("MS数据广播(TCP)连接失败", Tip("click socketConnectBtn"));

        var ms = new TcpListener(IPAddress.Loopback, 0);
        ms.Start();
        Do("type serverPortInputField " + ((IPEndPoint)ms.LocalEndpoint).Port);
        Assert.Equal("MS数据广播(TCP)连接成功", Tip("click socketConnectBtn"));
        // Pending is true only if the panel's connect reached this listener.
        Assert.True(ms.Pending());
        ms.Stop();
    }

    [Fact]
    public void ConnectAndDisconnectTheController()
    {
        var hand = Plug("controller12");
        Do("click portConnectBtn");
        Assert.Equal("断开连接", ConnectLabel());
        Assert.True(DorbedexSerialPort.Instance.GetSerialPortState(hand.Port));
        Do("click portConnectBtn");
        Assert.Equal("连接设备", ConnectLabel());
        Assert.False(DorbedexSerialPort.Instance.GetSerialPortState(hand.Port));
    }

    [Fact]
    public void PluggedControllerIsListedAndRemovedWhenItGoes()
    {
        using (new Hand("/dev/ttyUSB9"))
        {
            Until(() => Listed("/dev/ttyUSB9"));
            OpenLastPortAndUnplugIt("/dev/ttyUSB10");
            Assert.Equal("连接设备", ConnectLabel());
        }
    }

    [Fact]
    public void RestartGoesOnlyToAnOpenController()
    {
        var hand = Plug("controller13");
        Do("click restartBtn");
        // With the port not yet opened, the controller must receive no bytes.
        Assert.Empty(hand.Received());
        Do("click portConnectBtn", "click restartBtn");
        Assert.Equal("Restart\n", Encoding.ASCII.GetString(hand.Received()));
    }

    [Fact]
    public void HandRotationToggleGoesToTheCurrentController()
    {
        var hand = Plug("controller14");
        Do("toggle handRotationRToggle on");
        Assert.Empty(hand.Received());
        // The first "on" changes the toggle but reaches no controller; after connecting, "off" and
        // then "on" each change it, so exactly two lines arrive, 0 then 1.
        Do("click portConnectBtn", "toggle handRotationRToggle off", "toggle handRotationRToggle on");
        Assert.Equal("HandRotation:0\nHandRotation:1\n", Encoding.ASCII.GetString(hand.Received()));
    }
}
