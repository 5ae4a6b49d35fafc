using System.IO.Ports;

/// <summary>
/// Opens and closes the controller's port and sends it its commands as text lines.
/// </summary>
public class Driver_Lannorix : Singleton<Driver_Lannorix>
{
    string curDevice = string.Empty;
    bool isHandRotation;

    public bool OpenSerialPortDevice(string portName)
    {
        return DorbedexSerialPort.Instance.OpenSerialPort(portName, 115200, Parity.None, 8, StopBits.One, false, false);
    }

    public bool CloseSeroalPortDevice(string portName)
    {
        return DorbedexSerialPort.Instance.CloseSerialPort(portName);
    }

    public void SetCurDevice(string portName)
    {
        curDevice = portName;
    }

    public void RestartController(string portName)
    {
        DorbedexSerialPort.Instance.SendMessage(portName, 1, "Restart\n");
    }

    /// <summary>
    /// Kept, and sent to the current device when one is open.
    /// </summary>
    public void SetHandRotationToggle(bool isOn)
    {
        isHandRotation = isOn;
        if (curDevice != string.Empty)
        {
            DorbedexSerialPort.Instance.SendMessage(curDevice, 1, "HandRotation:" + (isHandRotation ? 1 : 0) + "\n");
        }
    }
}
