/*
 * Keeps one record per opened serial port, holding the port and its DataManager, and watches the
 * system port list for ports being plugged in or pulled out. A timer polls every 1500 ms after a 2
 * s start delay. Each tick is moved to the main thread, compares the new list with the previous
 * one, raises deviceChangeEvent for each change and closes the records of removed ports. Open,
 * close, state, send and lookup calls all go through a concurrent dictionary keyed by port name.
 * Each catches its own exceptions and reports failure as false or null. Destory stops the timer,
 * drops subscribers and closes every record.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;
using System.Timers;
using System.Collections.Concurrent;

/// <summary>
/// A value type, so records read with TryGetValue are copies. Changing one does not change the
/// dictionary entry.
/// </summary>
struct SerialPortInfo : IDeviceInfo
{
    public string deviceId { get; set; }
    public SerialPort sp;
    public DataManager dataManager { get; set; }

}

public class DorbedexSerialPort : Singleton<DorbedexSerialPort>
{
    /// <summary>
    /// Keyed by port name. A name is present only between a successful open and a close.
    /// </summary>
    ConcurrentDictionary<string, SerialPortInfo> serialPortInfoDic = new ConcurrentDictionary<string, SerialPortInfo>();

    UniversalTimer searchDeviceTimer;//查询设备状态
    public event Action<string, int> deviceChangeEvent;//0 insert  1 remove

    /// <summary>
    /// Port names seen on the last tick. It starts empty, so the first tick reports every port
    /// already present as inserted, which fills the UI list.
    /// </summary>
    List<string> prePortList = new List<string>();

    /// <summary>
    /// Device polling starts 2 s after construction and then runs every 1500 ms. The timer is made
    /// at once, so a Destory within those 2 s keeps it from starting.
    /// </summary>
    public DorbedexSerialPort()
    {
        Debug.Log("执行DorbedexSerialPort");
        searchDeviceTimer = new UniversalTimer(OnSearDeviceTimerEvent, 1500);
        Task.Run(() =>
        {
            Thread.Sleep(2000);
            searchDeviceTimer?.StartTimer();
        });

    }

    void OnSearDeviceTimerEvent(object source, ElapsedEventArgs e)
    {
        // With no Loom the tick is skipped and prePortList keeps its old value, so the changes are
        // reported on a later tick.
        if (Loom.Instance == null) return;
        Loom.Instance.AddEventOnMainThread(() =>
        {
            // Runs on the main thread, so deviceChangeEvent handlers can touch Unity objects.
            var newPortList = GetSerialPortList();

            // Both differences are taken on every tick, so a port that goes while another comes
            // is seen even when the count stays the same.
            var insertPorts = newPortList.Except(prePortList).ToList();
            var pullOutPorts = prePortList.Except(newPortList).ToList();
            //插入设备
            if (insertPorts.Count > 0)
            {
                if (insertPorts != null)
                {
                    for (int i = 0; i < insertPorts.Count; i++)
                    {
                        string port = insertPorts[i];
                        deviceChangeEvent?.Invoke(port, 0);
                        Debug.Log("插入设备:" + port);
                    }

                }
            }
            //拔掉设备
            if (pullOutPorts.Count > 0)
            {
                if (pullOutPorts != null)
                {
                    for (int i = 0; i < pullOutPorts.Count; i++)
                    {
                        string port = pullOutPorts[i];
                        deviceChangeEvent?.Invoke(port, 1);
                        Debug.Log("拔掉设备:" + port);
                    }

                    // Every removal is announced before any port is closed, so a handler still
                    // sees the port as open while it runs.
                    for (int i = 0; i < pullOutPorts.Count; i++)
                    {
                        string port = pullOutPorts[i];
                        CloseSerialPort(port);

                    }
                }
            }
            // Replaced only after both differences have been handled.
            prePortList = newPortList;



        });
    }

    public List<string> GetSerialPortList()
    {
        List<string> portList = new List<string>();
        try
        {
            string[] ports = SerialPort.GetPortNames();
            if (ports != null)
            {
                // Distinct removes repeated names so one port is not reported twice. If an
                // exception occurs the list stays empty, so that tick sees every known port as
                // pulled out and closes its record.
                portList = ports.Distinct().ToList();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("获取串口列表错误:" + e);
        }

        return portList;
    }


    public bool OpenSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopbits, bool dtrEnable, bool rtsEnable)
    {
        bool isHandled = false;
        try
        {
            SerialPortInfo info;
            // A name that is already open returns true without reopening, so new baud rate and
            // other settings are ignored until the port is closed.
            if (serialPortInfoDic.TryGetValue(portName, out info))
            {
                isHandled = true;

            }
            else
            {
                SerialPort sp = new SerialPort(portName, baudRate, parity, dataBits, stopbits);
                // 8 KB read buffer, set before Open.
                sp.ReadBufferSize = 1024 * 8;
                sp.DtrEnable = dtrEnable;
                sp.RtsEnable = rtsEnable;
                // If Open throws, for example on a busy or missing port, nothing is stored and the
                // method returns false.
                sp.Open();
                // Built after Open because the DataManager constructor starts its receive thread
                // right away.
                DataManager dataManager = new DataManager(sp);

                info.deviceId = portName;
                info.sp = sp;
                info.dataManager = dataManager;

                bool addResult = serialPortInfoDic.TryAdd(portName, info);
                Debug.Log("打开设备:" + portName + "  结果:" + addResult);
                isHandled = true;
            }

        }
        catch (Exception e)
        {
            Debug.LogError("打开串口失败:" + e);
            isHandled = false;
        }
        return isHandled;

    }

    public bool CloseSerialPort(string portName)
    {
        bool isHandled = false;
        try
        {
            SerialPortInfo info;
            // Removing the entry first means lookups stop finding the port before its resources
            // are released. An unknown name returns false.
            bool result = serialPortInfoDic.TryRemove(portName, out info);

            if (result)
            {
                if (info.sp != null)
                {
                    if (info.sp.IsOpen)
                    {
                        info.sp.Dispose();
                        info.sp.Close();
                    }
                }

                if (info.dataManager != null)
                {
                    // Ends the DataManager's receive loop.
                    info.dataManager.Destory();
                }

                isHandled = true;
                Debug.Log("设备:" + portName + "  资源释放成功");
            }


        }
        catch (Exception e)
        {
            Debug.LogError($"设备:{portName}  资源释放失败{e}");
        }

        return isHandled;
    }

    public bool GetSerialPortState(string portName)
    {
        bool state = false;
        try
        {
            SerialPortInfo info;
            if (serialPortInfoDic.TryGetValue(portName, out info))
            {
                // False for unknown names as well as for closed ports.
                state = info.sp.IsOpen;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"获取串口{portName}连接状态错误{e}");
        }
        return state;
    }

    public bool SendMessage(string portName, int msgType, string msg)
    {
        bool isHandled = false;
        try
        {
            SerialPortInfo info;
            if (serialPortInfoDic.TryGetValue(portName, out info))
            {
                if (info.sp != null && info.sp.IsOpen)
                {
                    if (msg != null)
                    {
                        // Type 0 treats msg as hex text, two characters per byte: "0A1B" is sent
                        // as 0x0A, 0x1B. With an odd length the last character is dropped. Any
                        // other type writes msg as text.
                        if (msgType == 0)
                        {
                            byte[] bytes = new byte[msg.Length / 2];
                            for (int i = 0; i < bytes.Length; i++)
                            {
                                bytes[i] = Convert.ToByte(msg.Substring(i * 2, 2), 16);
                            }
                            info.sp.Write(bytes, 0, bytes.Length);
                        }
                        else if (msgType == 1)
                        {
                            info.sp.Write(msg);
                        }
                        else
                        {
                            info.sp.Write(msg);
                        }

                    }
                    else
                    {
                        Debug.LogError("发送的消息:NULL");
                    }

                    // isHandled means the port was found open, so a null message still returns
                    // true.
                    isHandled = true;
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError("发送消息失败:" + msg + "/n" + e);
        }
        return isHandled;
    }
    public bool SendMessage(string portName, byte[] bytes)
    {
        bool isHandled = false;
        try
        {
            SerialPortInfo info;
            if (serialPortInfoDic.TryGetValue(portName, out info))
            {
                if (info.sp != null && info.sp.IsOpen)
                {
                    if (bytes != null)
                    {
                        info.sp.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        Debug.LogError("发送的消息:NULL");
                    }
                    isHandled = true;
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError($"发送消息失败:{e}");
        }
        return isHandled;
    }

    public DataManager GetDataManager(string portName)
    {
        DataManager dm = null;
        try
        {
            SerialPortInfo info;
            if (serialPortInfoDic.TryGetValue(portName, out info))
            {
                // Null when the port was not opened through this class.
                dm = info.dataManager;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"获取DataManager错误:{e}");
        }
        return dm;
    }


    long GetTimestamp_MS()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public bool Destory()
    {
        bool isHandled = false;
        try
        {
            if (searchDeviceTimer != null)
            {
                searchDeviceTimer.DestoryTimer();
                searchDeviceTimer = null;
            }

            if (deviceChangeEvent != null)
            {
                // Clearing the event drops every subscriber at once.
                deviceChangeEvent = null;
            }

            // The keys are copied first because CloseSerialPort removes entries while the loop
            // runs.
            var keys = serialPortInfoDic.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                CloseSerialPort(keys[i]);
            }

            isHandled = true;
        }
        catch (Exception e)
        {
            Debug.LogError("释放串口资源失败:" + e);
        }
        return isHandled;
    }
}
