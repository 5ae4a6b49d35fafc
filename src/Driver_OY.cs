using System.Collections.Generic;
using System.IO.Ports;

/// <summary>
/// Keeps which avatar binding drives each open port and passes the panel's settings to it.
/// </summary>
public class Driver_OY : Singleton<Driver_OY>
{
    Dictionary<string, DeviceBinding_OY> deviceBindingDic = new Dictionary<string, DeviceBinding_OY>();
    string curDevice = string.Empty;

    /// <summary>
    /// Opens the port, hands the binding to the port's DataManager for the hand's replies, and
    /// asks the hand (id 02) to identify itself with command 00.
    /// </summary>
    public bool OpenSerialPortDevice(string portName, DeviceBinding_OY deviceBinding)
    {
        bool isHandled = DorbedexSerialPort.Instance.OpenSerialPort(portName, 115200, Parity.None, 8, StopBits.One, false, false);
        if (isHandled)
        {
            DorbedexSerialPort.Instance.GetDataManager(portName).deviceBinding_OY = deviceBinding;
            string command = "55AA02010000";
            command += deviceBinding.CalculateLRC(command, 0);
            DorbedexSerialPort.Instance.SendMessage(portName, 0, command);
        }
        return isHandled;
    }

    public bool CloseSeroalPortDevice(string portName)
    {
        return DorbedexSerialPort.Instance.CloseSerialPort(portName);
    }

    public void AddOrUpdateDevice(string portName, DeviceBinding_OY deviceBinding)
    {
        deviceBindingDic[portName] = deviceBinding;
    }

    public void RemoveDevice(string portName)
    {
        deviceBindingDic.Remove(portName);
    }

    public DeviceBinding_OY GetDeviceBinding_OY(string portName)
    {
        DeviceBinding_OY deviceBinding;
        deviceBindingDic.TryGetValue(portName, out deviceBinding);
        return deviceBinding;
    }

    public void SetCurDevice(string portName)
    {
        curDevice = portName;
    }

    public void SetModulus(string portName, int value)
    {
        GetDeviceBinding_OY(portName)?.SetModulus(portName, value);
    }

    public void SetDriverModel(string portName, int value)
    {
        GetDeviceBinding_OY(portName)?.SetDriverModel(portName, value);
    }

    public void SetShowModel(string portName)
    {
        GetDeviceBinding_OY(portName)?.SetShowModel(portName, true);
    }

    /// <summary>
    /// Plays the motion on the hand of the port that the panel has selected.
    /// </summary>
    public void SetRecordMotion(DexterousHandMotion dexterousHandMotion, int loopCount)
    {
        GetDeviceBinding_OY(curDevice)?.SetRecordMotion(curDevice, dexterousHandMotion, loopCount);
    }
}
