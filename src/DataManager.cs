/*
 * Reads raw bytes from one already-open serial port on a background thread, turns each read into
 * uppercase hex text and rebuilds frames that begin with the 55AA header. The constructor starts
 * the receive thread at once. On each pass the new hex goes to JointPackage_OY, which joins it to
 * the text left over from earlier reads, cuts out every complete frame for HandleOYMsg and keeps
 * the incomplete tail in redundancyData. A type-00 reply marks the port as a known device and
 * posts its byte 3 to deviceBinding_OY on the main thread. Destory ends the loop, and
 * ClearCacheMsg drops the leftover text under the same lock.
 */
using System.IO.Ports;
using System;
using UnityEngine;
using System.Threading;
using System.Text;
using System.Collections.Concurrent;

public class DataManager
{
    SerialPort sp;
    string sn;
    /// <summary>
    /// Cleared by Destory. The receive loop checks it once per pass, so the thread ends after it
    /// finishes the current read.
    /// </summary>
    bool isWorking = true;
    Thread receiveMsgThread;

    StringBuilder receiveMsg = new StringBuilder(1024 * 3);

    Thread handleMsgThread;

    /// <summary>
    /// Guards redundancyData between the receive thread and callers of ClearCacheMsg.
    /// </summary>
    object lock_obj = new object();
    StringBuilder jointData = new StringBuilder(1024 * 2);

    TimeSpan sleepTime;

    public DeviceType deviceType = DeviceType.OYMotion;

    /// <summary>
    /// Hex text of an incomplete frame, or of a trailing byte, carried over to the next read. Each
    /// byte takes two hex characters.
    /// </summary>
    public string redundancyData = string.Empty;
    public bool isOYDevice = false;

    ConcurrentQueue<string> msgQueue;


    /// <summary>
    /// Must be assigned before a type-00 reply arrives, because the main-thread callback in
    /// HandleOYMsg uses it.
    /// </summary>
    public DeviceBinding_OY deviceBinding_OY;


    public DataManager(SerialPort sp)
    {
        this.sp = sp;
        sn = sp.PortName;

        msgQueue = new ConcurrentQueue<string>();

        // 100 ticks is 10 microseconds between polls of BytesToRead.
        sleepTime = TimeSpan.FromTicks(100);
        receiveMsgThread = new Thread(DataReceived);
        receiveMsgThread.IsBackground = true;
        receiveMsgThread.Priority = System.Threading.ThreadPriority.Highest;
        receiveMsgThread.Start();


    }


    void DataReceived()
    {
        while (isWorking)
        {
            if (sp.IsOpen)
            {
                int bytesToRead = sp.BytesToRead;
                if (bytesToRead > 0)
                {
                    byte[] msg = new byte[bytesToRead];
                    try
                    {
                        sp.Read(msg, 0, bytesToRead);
                        StringBuilder hexString = new StringBuilder(bytesToRead * 2);
                        foreach (byte b in msg)
                        {
                            // X2 gives two uppercase digits per byte, so 0x5A becomes "5A". This
                            // keeps every byte at an even offset in the text, which IndexOfHeader
                            // relies on.
                            hexString.Append(b.ToString("X2"));
                        }
                        HandleMsg(hexString.ToString());
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("串口:" + sn + "  接收数据错误:" + e);
                    }
                }
            }
            Thread.Sleep(sleepTime);
        }
    }

    void HandleMsg(string dataStr)
    {
        if (deviceType == DeviceType.OYMotion)
        {
            JointPackage_OY(dataStr);
        }
    }

    void JointPackage_OY(string inputData)
    {
        lock (lock_obj)
        {
            try
            {
                string dataStr = (redundancyData + inputData);
                redundancyData = string.Empty;
                int position = IndexOfHeader(dataStr, 0);

                // With no header found, only the last byte is kept, so a header split across two
                // reads can still be matched later.
                if (position == -1)
                {
                    redundancyData = dataStr.Substring(dataStr.Length - 2);
                    return;
                }
                // Six bytes (12 hex characters) must be present before the length byte can be
                // read. A frame cut short at either check is kept whole, from its header on, for
                // the next read.
                while (true)
                {
                    //剩余长度不够
                    if (position + 2 * 6 > dataStr.Length)
                    {
                        //保存数据
                        redundancyData = dataStr.Substring(position);
                        break;
                    }
                    // Byte 5 holds the payload length, and the frame adds 7 fixed bytes to it.
                    // With a length byte of 03 the payload is 6 hex characters and the frame is 6
                    // + 14 = 20 characters, or 10 bytes.
                    int dataLength = Int32.Parse(dataStr.Substring(position + 5 * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier) * 2;
                    if (position + dataLength + 7 * 2 > dataStr.Length)
                    {
                        redundancyData = dataStr.Substring(position);
                        break;
                    }

                    // HandleOYMsg gets exactly one frame, header first.
                    HandleOYMsg(dataStr.Substring(position, dataLength + 7 * 2));

                    // Bytes between this frame and the next header are skipped.
                    position += dataLength + 7 * 2;
                    int next = IndexOfHeader(dataStr, position);
                    if (next == -1)
                    {
                        // When the last frame ends exactly at the end of the text, position equals
                        // Length and nothing is kept. Otherwise only the final byte is kept, as in
                        // the no-header case.
                        redundancyData = dataStr.Substring(Math.Max(position, dataStr.Length - 2));
                        break;
                    }
                    position = next;
                }

            }
            catch (Exception)
            {
                // A parse error drops the current text. redundancyData was already cleared, so the
                // next read starts fresh.
                Debug.LogError("拼接数据异常");
                return;
            }
        }
    }

    /// <summary>
    /// The first "55AA" from start that begins on a byte boundary (an even offset in the hex
    /// text), or -1.
    /// </summary>
    int IndexOfHeader(string dataStr, int start)
    {
        int position = dataStr.IndexOf("55AA", start);
        // In C#, -1 % 2 is -1, so a miss ends the loop. Example: in "F55AA055AA" the match at 1
        // straddles bytes F5 5A A0 and is skipped, and the match at 6 is returned.
        while (position % 2 == 1)
        {
            position = dataStr.IndexOf("55AA", position + 1);
        }
        return position;
    }

    void HandleOYMsg(string dataStr)
    {
        if (!dataStr.Contains("55AA")) return;

        // Byte 4 (hex offset 8) is the message type. Byte 3 (offset 6) is what a type-00 reply
        // passes to SetOYInfo.
        string messageType = dataStr.Substring(8, 2);
        // Only frames whose type byte has bit 7 clear are treated as replies; the rest log byte 5.
        bool isHighestBitClear = IsHighestBitClear(messageType);
        messageType = ConvertLow7(messageType);

        if (isHighestBitClear)
        {
            if (messageType == "00")
            {
                isOYDevice = true;
                // Posted to the main thread because this code runs on the receive thread.
                Loom.Instance.AddEventOnMainThread(() =>
                {
                    deviceBinding_OY.SetOYInfo(sn, true, dataStr.Substring(6, 2));
                });
            }
        }
        else
        {
            Debug.Log("错误码:" + dataStr.Substring(10, 2));
        }

    }



    public void ClearCacheMsg()
    {
        // Taking the lock means a clear never lands in the middle of a frame being assembled.
        lock (lock_obj)
        {
            receiveMsg.Clear();
            redundancyData = string.Empty;
        }
    }

    bool IsHighestBitClear(string hex)
    {
        byte value = Convert.ToByte(hex, 16);
        return (value & 0b1000_0000) == 0;
    }

    string ConvertLow7(string hexInput)
    {
        // Example: "81" gives 0x81 & 0x7F = 0x01, which is returned as "01". Input that is not
        // valid hex makes Convert.ToByte throw.
        byte byteValue = Convert.ToByte(hexInput, 16);

        byte newValue = (byte)(byteValue & 0b0111_1111);

        return newValue.ToString("X2");
    }



    /// <summary>
    /// Only stops the receive loop. Closing the port is left to the caller, as CloseSerialPort
    /// does. Returns true unless setting the flag throws.
    /// </summary>
    public bool Destory()
    {
        bool isHandled = false;
        try
        {
            isWorking = false;
            isHandled = true;
        }
        catch (Exception e)
        {
            Debug.LogError("DM释放资源失败:" + e);
        }
        return isHandled;
    }


}
