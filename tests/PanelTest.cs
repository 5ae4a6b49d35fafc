using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A pty pair made by socat: the program opens Port, the test plays the hand on the far end.
/// </summary>
public sealed class Hand : IDisposable
{
    public readonly string Port;
    readonly Process socat;
    readonly FileStream output;
    readonly BlockingCollection<byte> received = new BlockingCollection<byte>();

    public Hand(string port)
    {
        Port = port;
        string far = "/tmp/far-" + Path.GetFileName(port);
        File.Delete(port);
        File.Delete(far);
        socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={port},raw,echo=0 pty,link={far},raw,echo=0") { UseShellExecute = false });
        for (int i = 0; i < 100 && !(File.Exists(port) && File.Exists(far)); i++)
        {
            Thread.Sleep(20);
        }
        output = new FileStream(far, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        var input = new FileStream(far, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        var reader = new Thread(() =>
        {
            var buffer = new byte[1024];
            try
            {
                for (int count; (count = input.Read(buffer, 0, buffer.Length)) > 0;)
                {
                    foreach (byte b in buffer.Take(count))
                    {
                        received.Add(b);
                    }
                }
            }
            catch (IOException)
            {
            }
        });
        reader.IsBackground = true;
        reader.Start();
    }

    /// <summary>
    /// What the program has sent since the last call, given a moment to arrive.
    /// </summary>
    public byte[] Received()
    {
        Thread.Sleep(150);
        var bytes = new List<byte>();
        while (received.TryTake(out byte b))
        {
            bytes.Add(b);
        }
        return bytes.ToArray();
    }

    public void Send(IEnumerable<byte> bytes)
    {
        byte[] data = bytes.ToArray();
        output.Write(data, 0, data.Length);
        output.Flush();
    }

    public void Dispose()
    {
        Process.Start("kill", socat.Id.ToString()).WaitForExit();
        socat.WaitForExit();
    }
}

/// <summary>
/// A panel's scene as the start builds it, driven by the start's typed lines.
/// </summary>
public abstract class PanelTest<T> : IDisposable where T : MonoBehaviour
{
    protected readonly T ui;
    readonly List<Hand> hands = new List<Hand>();

    protected PanelTest(T ui)
    {
        this.ui = ui;
        Frames(1);
    }

    protected TWidget Widget<TWidget>(string name)
    {
        return (TWidget)typeof(T).GetField(name).GetValue(ui);
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Host.Do(ui, line);
        }
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Tick();
        }
    }

    /// <summary>
    /// Runs frames in real time until the condition holds, for 8 s at most.
    /// </summary>
    protected static void Until(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 8)
        {
            PlayerLoop.Tick();
            Thread.Sleep(16);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The tip that the line brings up; its 2 s are then run, so that the next one can show.
    /// </summary>
    protected string Tip(string line)
    {
        Do(line);
        var tips = Widget<Text>("tipsText");
        string tip = tips.gameObject.activeSelf ? tips.text : null;
        Frames(125);
        return tip;
    }

    protected string ConnectLabel()
    {
        return Widget<Button>("portConnectBtn").transform.GetChild(0).GetComponent<Text>().text;
    }

    /// <summary>
    /// Lists the port in the COM dropdown, as the hot-plug does, and selects it.
    /// </summary>
    protected void Select(string port)
    {
        var options = Widget<Dropdown>("comDropdown").options;
        if (!options.Any(option => option.text == port))
        {
            options.Add(new Dropdown.OptionData(port));
        }
        Do("select comDropdown " + options.FindIndex(option => option.text == port));
    }

    protected bool Listed(string port)
    {
        return Widget<Dropdown>("comDropdown").options.Any(option => option.text == port);
    }

    /// <summary>
    /// With another port listed already, plugs the port in, opens it as the last option and
    /// unplugs it: it leaves the list, is closed, and the selection stays in the list.
    /// </summary>
    protected void OpenLastPortAndUnplugIt(string port)
    {
        var comDropdown = Widget<Dropdown>("comDropdown");
        using (new Hand(port))
        {
            Until(() => Listed(port));
            Do("select comDropdown " + (comDropdown.options.Count - 1), "click portConnectBtn");
            Assert.True(DorbedexSerialPort.Instance.GetSerialPortState(port));
            Assert.Equal("断开连接", ConnectLabel());
        }
        Until(() => !Listed(port) && !DorbedexSerialPort.Instance.GetSerialPortState(port));
        Assert.InRange(comDropdown.value, 0, comDropdown.options.Count - 1);
    }

    protected Hand Plug(string name)
    {
        var hand = new Hand("/tmp/" + name);
        hands.Add(hand);
        Select(hand.Port);
        return hand;
    }

    /// <summary>
    /// A frame as the hand protocol has it: 55 AA, the body, and the XOR of the body.
    /// </summary>
    protected static byte[] Frame(IEnumerable<byte> body)
    {
        return new byte[] { 0x55, 0xAA }.Concat(body).Concat(new[] { body.Aggregate((byte)0, (check, b) => (byte)(check ^ b)) }).ToArray();
    }

    public void Dispose()
    {
        PlayerLoop.Quit();
        foreach (var hand in hands)
        {
            DorbedexSerialPort.Instance.CloseSerialPort(hand.Port);
            hand.Dispose();
        }
    }
}
