/*
 * Drives the OY panel scene through the PanelTest helpers. Plug opens a socat pty standing in for
 * a hand, Do types the same lines a user would give, Frames ticks the player loop by hand, and
 * Received drains what the program wrote to the hand. The tests cover tips, hot-plugged ports,
 * connecting, reply parsing, live PWM frames, frame rate, motion replay, auto show, per-port
 * settings and the UDP link. Since ticks only advance in Frames, the real-time sleeps in Received
 * do not move the panel's clock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class OYPanelTests : PanelTest<UIManager_OY>
{
    public OYPanelTests() : base(Scenes.BuildOY(Scenes.Motions))
    {
    }

    /// <summary>
    /// Plugs a hand and connects it. The first 7 bytes the hand receives must be 55 AA 02 01 00 00
    /// and then the XOR 02^01^00^00 = 03.
    /// </summary>
    Hand Connect(string name)
    {
        var hand = Plug(name);
        Assert.Equal("打开设备成功", Tip("click portConnectBtn"));
        Assert.Equal(Frame(new byte[] { 0x02, 0x01, 0x00, 0x00 }), hand.Received().Take(7));
        return hand;
    }

    /// <summary>
    /// Builds the frame expected for one motion step: the body 02 01 4F 12, then a low byte, a high
    /// byte and a speed byte for each of six fingers. That gives 18 payload bytes (0x12) and a
    /// 25-byte frame.
    /// </summary>
    static byte[] Step(MotionSequences step)
    {
        return Frame(new byte[] { 0x02, 0x01, 0x4F, 0x12 }.Concat(Enumerable.Range(0, 6).SelectMany(i => new[] { (byte)step.position[i], (byte)(step.position[i] >> 8), (byte)step.speed[i] })));
    }

    [Fact]
    public void TipsShowTwoSecondsEachInTurnAndKeyHTogglesThePanel()
    {
        // Queued tips show one at a time. At 115 ticks the first is still up, by 125 the second
        // has replaced it, and 125 ticks after that the tip is hidden.
        ui.ShowLog("一");
        ui.ShowLog("二");
        Frames(115);
        Assert.Equal("一", ui.tipsText.text);
        Frames(10);
        Assert.Equal("二", ui.tipsText.text);
        Frames(125);
        Assert.False(ui.tipsText.gameObject.activeSelf);

        // The key is handled on the next tick, hence Frames(1) after each press.
        Do("key H");
        Frames(1);
        Assert.False(ui.totalPanel.activeSelf);
        Do("key H");
        Frames(1);
        Assert.True(ui.totalPanel.activeSelf);
    }

    [Fact]
    public void PluggedPortIsListedAndRemovedWhenItGoes()
    {
        using (new Hand("/dev/ttyUSB6"))
        {
            // Until ticks in real time, since the port list is polled while ticks run.
            Until(() => Listed("/dev/ttyUSB6"));
            OpenLastPortAndUnplugIt("/dev/ttyUSB7");
            var replugged = new Hand("/dev/ttyUSB7");
            Until(() => Listed("/dev/ttyUSB7"));
            // One port goes and another comes before the next poll.
            replugged.Dispose();
            using (new Hand("/dev/ttyUSB8"))
            {
                Until(() => Listed("/dev/ttyUSB8") && !Listed("/dev/ttyUSB7"));
            }
        }
        // With both pty links gone, both ports must leave the list.
        Until(() => !Listed("/dev/ttyUSB6") && !Listed("/dev/ttyUSB8"));
    }

    [Fact]
    public void ConnectAsksTheHandToIdentifyAndDisconnectClosesThePort()
    {
        // A path with no device behind it must give the open-failure tip and not throw.
        Select("/tmp/no-such-port");
        Assert.Equal("打开设备失败，可能被占用", Tip("click portConnectBtn"));

        var hand = Connect("hand2");
        Assert.Equal("断开连接", ConnectLabel());
        Assert.Equal("关闭设备成功", Tip("click portConnectBtn"));
        Assert.Equal("连接设备", ConnectLabel());
        Assert.False(DorbedexSerialPort.Instance.GetSerialPortState(hand.Port));
    }

    [Fact]
    public void ReplySplitAcrossReadsSetsTheHandIdAndAnErrorReplyIsLogged()
    {
        var hand = Connect("hand3");
        // The XOR check of this reply is 01^05^00^01^05 = 00, so the frame is 55 AA 01 05 00 01 05
        // 00.
        byte[] reply = Frame(new byte[] { 0x01, 0x05, 0x00, 0x01, 0x05 });
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            // Bytes with no 55 AA header: after parsing, at most two of them may stay behind as
            // leftovers.
            hand.Send(Enumerable.Repeat((byte)0x11, 300));
            Thread.Sleep(100);
            Assert.InRange(DorbedexSerialPort.Instance.GetDataManager(hand.Port).redundancyData.Length, 0, 2);
            // 05 5A A0 reads as hex text "055AA0": a header at an odd offset, not a frame.
            hand.Send(new byte[] { 0x05, 0x5A, 0xA0 }.Concat(Frame(new byte[] { 0x01, 0x05, 0x80, 0x01, 0x07 })).Concat(reply.Take(4)));
            Thread.Sleep(100);
            // The rest of the reply arrives in a later read, so the parser must join it to the
            // first four bytes.
            hand.Send(reply.Skip(4));
            Thread.Sleep(100);
            Frames(2);
        }
        finally
        {
            Console.SetOut(console);
        }
        // The middle frame, with 80 as its third body byte, is expected to put "错误码:" in the
        // console log.
        Assert.Contains("错误码:", log.ToString());
        // Drains what was sent. The next outgoing frame must carry 05 at index 2, where the
        // identify request had 02, which shows the id from the reply was taken up.
        hand.Received();
        Frames(2);
        Assert.Equal(0x05, hand.Received()[2]);
    }

    [Theory]
    [InlineData("L", "5 40 40 40 40 10", new[] { 1778, 13959, 13757, 13855, 13933, 5430 })]
    [InlineData("L", "99 99 99 99 99 99", new[] { 206, 10047, 9860, 10022, 9891, 8984 })]
    [InlineData("L", "-99 -99 -99 -99 -99 -99", new[] { 4023, 17383, 17168, 17210, 17471, 100 })]
    [InlineData("R", "-5 -45 -45 -45 -45 10", new[] { 2443, 13714, 13714, 13714, 13714, 6022 })]
    [InlineData("R", "99 99 99 99 99 99", new[] { 3354, 17383, 17383, 17383, 17383, 8984 })]
    [InlineData("R", "-99 -99 -99 -99 -99 -99", new[] { 1533, 10047, 10047, 10047, 10047, 100 })]
    [InlineData("L", "5 40 40 40 40 10", new[] { 1778, 13959, 13757, 13855, 13933, 5430 }, "de-DE")]
    public void LiveDriveSendsTheAvatarsFingersAsClampedPwm(string side, string angles, int[] pwm, string culture = "")
    {
        var hand = Connect("hand4");
        // Selects frame-rate option 5, picks the left (0) or right (1) hand, and poses actor 0's
        // fingers.
        Do("select frameRateDropdown 5", "select handDropdown " + (side == "R" ? 1 : 0), $"pose 0 {side} {angles}");
        var systemCulture = Thread.CurrentThread.CurrentCulture;
        // An empty name gives the invariant culture. The de-DE row repeats the first row to show
        // that comma decimals leave the bytes unchanged.
        Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        Frames(2);
        // Drops frames sent while the pose settled, so the next tick yields exactly one frame.
        hand.Received();
        Frames(1);
        Thread.CurrentThread.CurrentCulture = systemCulture;
        // Each finger is sent as a low byte, a high byte and speed 255. The ±99 rows pin the
        // limits: the last finger goes to 8984 and 100 on both sides, while the first finger's
        // ends swap, 206/4023 on L against 3354/1533 on R.
        byte[] body = new byte[] { 0x02, 0x01, 0x51, 0x12 }.Concat(pwm.SelectMany(value => new[] { (byte)value, (byte)(value >> 8), (byte)255 })).ToArray();
        Assert.Equal(Frame(body), hand.Received());
    }

    [Fact]
    public void FrameRateSetsHowOftenLiveFramesGo()
    {
        var hand = Connect("hand4r");
        // With frame-rate option 0, 120 ticks must produce exactly two 25-byte live frames.
        Do("select frameRateDropdown 0");
        hand.Received();
        Frames(120);
        Assert.Equal(2 * 25, hand.Received().Length);
    }

    [Fact]
    public void ClickingAMotionReplaysItsStepsAfterTheirDelays()
    {
        var hand = Connect("hand5");
        Do("select driverModelDropdown 1");
        hand.Received();
        // The first step must not arrive within 10 ticks but must arrive by tick 14. The second
        // step must not arrive in the next 26 ticks but must arrive 8 ticks after that.
        Do("play 1");
        Frames(10);
        Assert.Empty(hand.Received());
        Frames(4);
        var steps = ui.dexterousHandMotions[1].motionSequences;
        Assert.Equal(Step(steps[0]), hand.Received());
        Frames(26);
        Assert.Empty(hand.Received());
        Frames(8);
        Assert.Equal(Step(steps[1]), hand.Received());
    }

    [Fact]
    public void AutoShowPlaysEveryMotionInTurnTwoSecondsApart()
    {
        var hand = Connect("hand6");
        Do("select driverModelDropdown 1");
        hand.Received();
        Do("click autoShowBtn");
        Frames(60 * 8);
        // In 480 ticks every motion plays in order and then the first one starts again, so auto
        // show wraps around.
        var expected = ui.dexterousHandMotions.Concat(ui.dexterousHandMotions.Take(1)).SelectMany(motion => motion.motionSequences).Select(Step);
        Assert.Equal(expected.SelectMany(step => step), hand.Received());

        // Disconnecting and reconnecting stops auto show: after the reconnect request is drained,
        // 240 ticks send nothing.
        Do("click portConnectBtn", "click portConnectBtn");
        hand.Received();
        Frames(60 * 4);
        Assert.Empty(hand.Received());
    }

    [Fact]
    public void EachPortKeepsItsSettingsAndRecordModeHidesTheActorAndHandPickers()
    {
        var first = Plug("hand7a");
        Do("select frameRateDropdown 1", "select handDropdown 1", "select deviceDropdown 1", "select driverModelDropdown 1");
        Assert.False(ui.deviceDropdown.transform.parent.gameObject.activeSelf);
        Assert.False(ui.handDropdown.transform.parent.gameObject.activeSelf);
        Do("click portConnectBtn");

        Plug("hand7b");
        Func<int[]> values = () => new[] { ui.frameRateDropdown.value, ui.driverModelDropdown.value, ui.handDropdown.value, ui.deviceDropdown.value };
        // The order is frame rate, driver model, hand, device. A newly plugged port starts at 4,
        // 0, 0, 0, and reselecting the first port brings back its 1, 1, 1, 1.
        Assert.Equal(new[] { 4, 0, 0, 0 }, values());
        Select(first.Port);
        Assert.Equal(new[] { 1, 1, 1, 1 }, values());

        Do("select driverModelDropdown 0");
        Assert.True(ui.deviceDropdown.transform.parent.gameObject.activeSelf);
        Assert.True(ui.handDropdown.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void MsOverUdpConnectsAfterTheFieldChecksAndFillsTheActorList()
    {
        Do("type serverPortInputField");
        Assert.Equal("请输入ip和端口号", Tip("click socketConnectBtn"));
        // 70000 lies above 65535, the largest port number, so it gets the invalid-input tip rather
        // than the empty-field one.
        Do("type serverPortInputField 70000");
        Assert.Equal("请输入正确的ip和端口号", Tip("click socketConnectBtn"));
        Do("type serverPortInputField 9999", "type serverIpInputField 127.0.0.1", "type clientIpInputField 127.0.0.1");
        Assert.Equal("MS(UDP)连接成功", Tip("click socketConnectBtn"));
        // A second click while linked only reports the link that already exists.
        Assert.Equal("MS(UDP)已连接", Tip("click socketConnectBtn"));

        using (var ms = new UdpClient())
        {
            // The names arrive as one comma-separated, newline-ended UDP datagram sent to the
            // panel's client port. After 200 ms and 61 ticks they fill the device list in order.
            byte[] frame = Encoding.UTF8.GetBytes("甲,乙,丙\n");
            ms.Send(frame, frame.Length, "127.0.0.1", int.Parse(ui.clientPortInputField.text));
        }
        Thread.Sleep(200);
        Frames(61);
        Assert.Equal(new[] { "甲", "乙", "丙" }, ui.deviceDropdown.options.Select(option => option.text));
    }
}
