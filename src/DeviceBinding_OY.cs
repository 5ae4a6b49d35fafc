/*
 * Drives dexterous robot hands over DorbedexSerialPort, with each hand keyed by its serial number.
 * Each serial has an OYDeviceInfo record that holds the hand ID, the hand side, the send divisor,
 * the drive mode and the replay state. In real-time mode, Update sends a 25-byte frame every
 * modulus-th frame; GetMappingPWM derives its six servo values from the Euler angles of the
 * assigned finger transforms. In record mode, DriveRecordMotion coroutines replay a
 * DexterousHandMotion's steps as hex-string commands and can cycle through the whole UI motion
 * list. AddOyDeviceInfo must run for a serial before any setter has an effect, and it must run
 * only after Start has filled the motion list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class DeviceBinding_OY : MonoBehaviour
{
    public bool isOYDev = false;

    /// <summary>
    /// Per-serial record. OYDeviceInfo is a reference type (it is compared with null), so mutating
    /// a fetched record changes the stored entry directly. The later write-backs only reassign the
    /// same object.
    /// </summary>
    private Dictionary<string,OYDeviceInfo> oyDeviceInfoDic = new Dictionary<string, OYDeviceInfo>();
    /// <summary>
    /// Every replay coroutine started for a serial is appended here so that RemoveAllCoroutine can
    /// stop it. Finished coroutines stay listed until the next clear.
    /// </summary>
    private Dictionary<string, List<Coroutine>> snCoroutineDic = new Dictionary<string, List<Coroutine>>();

    /// <summary>
    /// Update counter shared by all devices, so devices with the same modulus send in the same
    /// frames.
    /// </summary>
    private uint count;

    /// <summary>
    /// Shared motion list taken from UIManager_OY in Start. Element 0 is the default motion for new
    /// and reset records, and show mode cycles through the whole array by index.
    /// </summary>
    private DexterousHandMotion[] dexterousHandMotions;

    /// <summary>
    /// Joint sources for the left hand. GetMappingPWM reads the x Euler angle of thumb1 and the z
    /// angle of all the others.
    /// </summary>
    [Header("左手")]
    public TransformProperty  thumb1L;  
    public TransformProperty thumb2L;   
    public TransformProperty indexFingerL; 
    public TransformProperty middleFingerL;
    public TransformProperty ringFingerL;  
    public TransformProperty littleFingerL;

    /// <summary>
    /// Right-hand counterparts, used when a record's handType is RightHand.
    /// </summary>
    [Header("右手")]
    public TransformProperty thumb1R;
    public TransformProperty thumb2R;
    public TransformProperty indexFingerR;
    public TransformProperty middleFingerR;
    public TransformProperty ringFingerR;
    public TransformProperty littleFingerR;


    private void Start()
    {
        // AddOyDeviceInfo and SetShowModel index this array, so they rely on Start having run
        // first.
        dexterousHandMotions = UIManager_OY.Instance.dexterousHandMotions;
    }

 

    private void Update()
    {       
        // Only RealTime records send here, because Record-mode devices are driven by coroutines
        // instead. Example: modulus 6 sends on counts 0, 6, 12 and so on, one frame in six, while
        // modulus 1 sends every frame. Since count starts at 0, the first Update sends for every
        // real-time device.
        foreach (var item in oyDeviceInfoDic)
        {
            string sn = item.Key;
            OYDeviceInfo oyDeviceInfo = item.Value;

            if (oyDeviceInfo != null)
            {
                if (oyDeviceInfo.driverModel == DriverModel.RealTime)
                {
                    int modulus = oyDeviceInfo.modulus;
                    if (count % modulus == 0)
                    {
                        SyncMotion_RealTime(sn, oyDeviceInfo.handType);
                    }

                }
            }
        }
        // Incremented once per frame after all devices have been checked, not once per device.
        count++;
    }

    /// <summary>
    /// 设置驱动模式
    /// </summary>
    /// <param name="value">0，实时驱动，1录制驱动</param>
    public void SetDriverModel(string sn, int value)
    {

        // Unknown serials are ignored. Any value other than 0 selects Record. Entering Record
        // starts no replay by itself; that waits for SetShowModel or SetRecordMotion.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];
            DriverModel driverModel = DriverModel.Null;
            if (value == 0)
            {
                driverModel = DriverModel.RealTime;
            }
            else
            {
                driverModel = DriverModel.Record;
            }
            curOyDeviceInfo.driverModel = driverModel;

            // Stopping the coroutines and clearing isShowModel here keeps a replay from sending
            // commands alongside Update's real-time frames.
            if (driverModel == DriverModel.RealTime)
            {
                RemoveAllCoroutine(sn);
                curOyDeviceInfo.isShowModel = false;
            }


            oyDeviceInfoDic[sn] = curOyDeviceInfo;
        }
    }

    /// <summary>
    /// 设置左右手
    /// </summary>
    /// <param name="value">0，左手，1右手</param>
    public void SetHandType(string sn, int value)
    {
        // Only 1 selects the right hand; 0 and every other value fall back to the left.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];
            HandType handType = HandType.LeftHand;
            if (value == 0)
            {
                handType = HandType.LeftHand;
            }
            else if (value == 1)
            {
                handType = HandType.RightHand;
            }
            else
            {
                handType = HandType.LeftHand;
            }
            curOyDeviceInfo.handType = handType;
            oyDeviceInfoDic[sn] = curOyDeviceInfo;
        }
    }

    /// <summary>
    ///  渲染录制手势
    /// </summary>
    public void SetShowModel(string sn, Boolean isOn)
    {
        // Calls for unknown serials, or outside Record mode, are ignored. Each call restarts from
        // motion 0, whether it switches on or off. With isOn set, the replay keeps cycling because
        // DriveRecordMotion checks isShowModel after each motion.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];

            DriverModel model = curOyDeviceInfo.driverModel;
            if (model == DriverModel.Record)
            {
                curOyDeviceInfo.isShowModel = isOn;
                curOyDeviceInfo.curMotionIndex = 0;
                curOyDeviceInfo.curDexterousHandMotion = dexterousHandMotions[0];

                // Earlier replay coroutines are stopped before the new one starts, so only one
                // sequence drives a device at a time. Switched off, nothing new starts.
                RemoveAllCoroutine(sn);
                if (isOn)
                {
                    Coroutine coroutine = StartCoroutine(DriveRecordMotion(sn));
                    AddCoroutine(sn, coroutine);
                }
            }
        }
    }

    /// <summary>
    ///  灵巧手校验相关
    /// </summary>
    public void SetOYInfo(string sn, bool isOYDevice,string handID_Hex)
    {
        Debug.Log("设备:" + sn + "  设置灵巧手ID:" + handID_Hex);

        // Unknown serials are ignored. Convert.ToByte with base 16 turns "0A" into 10 and throws
        // on text that is not hex or exceeds FF. No write-back is needed because the fetched
        // record is the stored object.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];
            curOyDeviceInfo.isOYDevice = isOYDevice;
            curOyDeviceInfo.handId = System.Convert.ToByte(handID_Hex, 16);
        }
    }

    /// <summary>
    /// 设置实时驱动帧率
    /// </summary>
    public void SetModulus(string sn, int value)
    {
        // UI index 0 to 5 maps to divisors 60, 12, 6, 3, 2 and 1, so a higher index sends more
        // often. Any other value sends every frame.
        int modulus = 2;
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];

            if (value == 0)
            {
                modulus = 60;
            }
            else if (value == 1)
            {
                modulus = 12;
            }
            else if (value == 2)
            {
                modulus = 6;
            }
            else if (value == 3)
            {
                modulus = 3;
            }
            else if (value == 4)
            {
                modulus = 2;
            }
            else if (value == 5)
            {
                modulus = 1;
            }
            else
            {
                modulus = 1;
            }

            curOyDeviceInfo.modulus = modulus;
            oyDeviceInfoDic[sn] = curOyDeviceInfo;
        }
    }

    public int GetFrame(string sn)
    {
        // Reverse of SetModulus. An unknown serial is treated as modulus 2 and gives index 4, and
        // a divisor outside the table gives 0.
        int modulus = 2;
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            modulus = oyDeviceInfoDic[sn].modulus;
        }

        int frame = 0;
        if (modulus == 60)
        {
            frame = 0;
        }
        else if (modulus == 12)
        {
            frame = 1;
        }
        else if (modulus == 6)
        {
            frame = 2;
        }
        else if (modulus == 3)
        {
            frame = 3;
        }
        else if (modulus == 2)
        {
            frame = 4;
        }
        else if (modulus == 1)
        {
            frame = 5;
        }
        else
        {
            frame = 0;
        }
        return frame;
    }

    public int GetHandType(string sn)
    {
        // Returns 0 for left and 1 for right. An unknown serial reports 0, the same as a left
        // hand.
        HandType handType = HandType.LeftHand;
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            handType = oyDeviceInfoDic[sn].handType;
        }
        int value = 0;
        if (handType == HandType.LeftHand)
        {
            value = 0;
        }
        else if (handType == HandType.RightHand)
        {
            value = 1;
        }
        else
        {
            value = 0;
        }
        return value;
    }

    public int GetDriverModel(string sn)
    {
        // An unknown serial or a Null mode reports 0, the same value as RealTime, so callers
        // cannot tell these cases apart.
        DriverModel driverModel = DriverModel.Null;
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            driverModel = oyDeviceInfoDic[sn].driverModel;
        }
        int value = 0;
        if (driverModel == DriverModel.RealTime)
        {
            value = 0;
        }
        else if (driverModel == DriverModel.Record)
        {
            value = 1;
        }
        else
        {
            value = 0;
        }

        return value;
    }

    /// <summary>
    /// 设置录制数据
    /// </summary>
    public void SetRecordMotion(string sn, DexterousHandMotion dexterousHandMotion, int loopCount)
    {
        Debug.Log("******SetRecordMotion-设备:" + sn + "  物体:"+ this.transform.name);

        // Plays the given motion once: isShowModel is cleared, so DriveRecordMotion does not move
        // on to the next list entry afterwards. The mode is not checked here; the coroutine exits
        // at once unless the device is in Record mode.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            var curOyDeviceInfo = oyDeviceInfoDic[sn];

            curOyDeviceInfo.curDexterousHandMotion = dexterousHandMotion;

            curOyDeviceInfo.isShowModel = false;


            RemoveAllCoroutine(sn);
            Coroutine coroutine = StartCoroutine(DriveRecordMotion(sn));
            AddCoroutine(sn, coroutine);

        }
        else
        {
            Debug.Log("设备:" + sn + "  信息不存在");
        }

    }

    /// <summary>
    /// 驱动录制数据
    /// </summary>
    IEnumerator DriveRecordMotion(string sn)
    {
        // Mode, hand ID and motion are copied once at the start, so changing them mid-replay does
        // not alter the running sequence. isShowModel is read live after the steps, so switching
        // show mode off ends the cycle after the current motion. A serial with no record ends the
        // coroutine at once.
        OYDeviceInfo oyDeviceInfo = null;
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            oyDeviceInfo = oyDeviceInfoDic[sn];
        }

        DriverModel driverModel = DriverModel.Record;
        byte handID = 2;

        DexterousHandMotion curDexterousHandMotion;

        if (oyDeviceInfo != null)
        {
            curDexterousHandMotion = oyDeviceInfo.curDexterousHandMotion;
            driverModel = oyDeviceInfo.driverModel;
            handID = oyDeviceInfo.handId;
        }
        else
        {
            yield break;
        }

       

        if (curDexterousHandMotion != null)
        {
            if (driverModel != DriverModel.Record)
            {
                Debug.Log("不是录制模式");
                yield break;
            }

            Debug.Log("开始指令:" + curDexterousHandMotion.title);
            MotionSequences[] motionSequences = curDexterousHandMotion.motionSequences;
            foreach (MotionSequences motion in motionSequences)
            {
                // Each step waits for its delay before sending, in milliseconds; a delay of 500
                // pauses 0.5 s before that step's command.
                yield return new WaitForSeconds(motion.delay / 1000f);

                // The command is a hex string: 55 AA, the hand ID, 01, 4F and the length 12. For
                // each servo it then adds a four-digit position and a two-digit speed, each passed
                // through Common.BigSmallConvert. With hand ID 2 it begins "55AA02014F12".
                string command = string.Empty;
                command += "55AA";
                command += handID.ToString("X2");
                command += "01";
                command += "4F";
                command += "12";

                for (int i = 0; i < motion.position.Count; i++)
                {
                    command += Common.BigSmallConvert(motion.position[i].ToString("X4"));
                    command += Common.BigSmallConvert(motion.speed[i].ToString("X2"));
                }

                // Length 0x12 is passed, so the checksum always spans 22 bytes from the hand ID
                // onward, which matches six servos of three bytes each.
                string lrcHex = CalculateLRC(command, 0x12);
                command += lrcHex;
                DorbedexSerialPort.Instance.SendMessage(sn, 0, command);
            }


            // In show mode, after a 2 s pause the next motion in the shared list is chosen,
            // wrapping to index 0 after the last. A fresh coroutine then replays it. Clearing the
            // serial's list before adding the new coroutine leaves only that one tracked.
            if (oyDeviceInfo.isShowModel)
            {
                yield return new WaitForSeconds(2);
                oyDeviceInfo.curMotionIndex++;
                if (oyDeviceInfo.curMotionIndex >= dexterousHandMotions.Length)
                {
                    oyDeviceInfo.curMotionIndex = 0;
                }
                curDexterousHandMotion = dexterousHandMotions[oyDeviceInfo.curMotionIndex];
                oyDeviceInfo.curDexterousHandMotion = curDexterousHandMotion;
                oyDeviceInfoDic[sn] = oyDeviceInfo;

                RemoveAllCoroutine(sn);
                Coroutine coroutine = StartCoroutine(DriveRecordMotion(sn));
                AddCoroutine(sn, coroutine);
            }

            Debug.Log("结束指令:" + curDexterousHandMotion.title);
        }
        else
        {
            Debug.Log("MotionSequences==null");
        }
    }

    /// <summary>
    /// 实时跟踪驱动手柄与灵巧手
    /// </summary>
    public void SyncMotion_RealTime(string sn, HandType handType)
    {
        OYDeviceInfo curOyDeviceInfo = null;

        // A serial with no record still sends, using hand ID 2.
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            curOyDeviceInfo = oyDeviceInfoDic[sn];
        }

        byte handID = 2;

        if (curOyDeviceInfo != null)
        {
            handID = curOyDeviceInfo.handId;
        }

        TransformProperty curthumb1;    //拇指第一关节
        TransformProperty curthumb2;    //拇指指根
        TransformProperty curindexFinger; //食指
        TransformProperty curmiddleFinger;//中指
        TransformProperty curringFinger;  //无名指
        TransformProperty curlittleFinger;  //小拇指

        // Any hand type other than RightHand uses the left joints.
        if (handType == HandType.LeftHand)
        {
            curthumb1 = thumb1L;
            curthumb2 = thumb2L;
            curindexFinger = indexFingerL;
            curmiddleFinger = middleFingerL;
            curringFinger = ringFingerL;
            curlittleFinger = littleFingerL;
        }
        else if (handType == HandType.RightHand)
        {
            curthumb1 = thumb1R;
            curthumb2 = thumb2R;
            curindexFinger = indexFingerR;
            curmiddleFinger = middleFingerR;
            curringFinger = ringFingerR;
            curlittleFinger = littleFingerR;
        }
        else{
            curthumb1 = thumb1L;
            curthumb2 = thumb2L;
            curindexFinger = indexFingerL;
            curmiddleFinger = middleFingerL;
            curringFinger = ringFingerL;
            curlittleFinger = littleFingerL;
        }


        // Frame layout: 55 AA, hand ID, 01, 51 and length 0x12. Then come six servos of three
        // bytes each, with 255 as the third byte, filling the 18 declared data bytes. The checksum
        // sits at index 24.
        byte[] buf = new byte[25];
        buf[0] = 0x55;
        buf[1] = 0xAA;
        buf[2] = handID;
        buf[3] = 0x01;
        buf[4] = 0x51;
        buf[5] = 0x12;

        // The index passed to GetMappingPWM is the servo slot and fixes the packet order: thumb
        // root, index, middle, ring, little, then thumb first joint. Mapped values stay under
        // 17500, so the cast to short keeps them. A -1 from an unknown index becomes FF FF.
        var thumb2 = SplitShort((short)GetMappingPWM(handType, 0, curthumb2));
        var indexFinger = SplitShort((short)GetMappingPWM(handType, 1, curindexFinger));
        var middleFinger = SplitShort((short)GetMappingPWM(handType, 2, curmiddleFinger));
        var ringFinger = SplitShort((short)GetMappingPWM(handType, 3, curringFinger));
        var littleFinger = SplitShort((short)GetMappingPWM(handType, 4, curlittleFinger));
        var thumb1 = SplitShort((short)GetMappingPWM(handType, 5, curthumb1));

        // Each servo's low byte goes ahead of its high one.
        buf[6] = thumb2.lowByte;
        buf[7] = thumb2.highByte;
        buf[8] = 255;

        buf[9] = indexFinger.lowByte;
        buf[10] = indexFinger.highByte;
        buf[11] = 255;

        buf[12] = middleFinger.lowByte;
        buf[13] = middleFinger.highByte;
        buf[14] = 255;

        buf[15] = ringFinger.lowByte;
        buf[16] = ringFinger.highByte;
        buf[17] = 255;

        buf[18] = littleFinger.lowByte;
        buf[19] = littleFinger.highByte;
        buf[20] = 255;

        //第一根拇指
        buf[21] = thumb1.lowByte;
        buf[22] = thumb1.highByte;
        buf[23] = 255;

        // XOR of buf[2] through buf[23]; the 55 AA header is left out.
        buf[24] = CalculateLRC(buf, 0x12);

        DorbedexSerialPort.Instance.SendMessage(sn, buf);
    }


    //根据角度获得映射灵动手的PWM
    private int GetMappingPWM(HandType handType, int index, TransformProperty transformProperty)
    {
        // Each joint angle is clamped to its range, mapped linearly, multiplied by 100 and
        // truncated. -1 is returned when the hand type or index has no formula.
        int mappingPWM = -1;
        Vector3 angle = transformProperty.GetEulerAngle();

        if (handType == HandType.LeftHand)
        {
            //0是大拇指根部关节，上  0~20度  ,hand左
            if (index == 0)
            {
                float z = angle.z;

                if (z > 12.0f)
                {
                    z = 12;
                }
                if (z < -5f)
                {
                    z = -5;
                }
                // Left thumb root: z 12 gives about 2.07, so 206, and z -5 gives about 40.24, so
                // 4023. More bend gives a smaller value.
                z = (-2.245294f) * z + 29.009413f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //食指根部
            else if (index == 1)
            {
                float z = angle.z;

                if (z > 80.0f)
                {
                    z = 80;
                }
                if (z < 5)
                {
                    z = 5;
                }

                // Left index: z 5 gives 173.83, about 17383, and z 80 gives about 100.47, about
                // 10047. The middle, ring and little fingers use slightly different slopes and
                // offsets over much the same span, for example little 17471 down to 9891.
                z = (-0.9781333f) * z + 178.72067f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //中指根部
            else if (index == 2)
            {
                float z = angle.z;

                if (z > 80.0f)
                {
                    z = 80;
                }
                if (z < 5)
                {
                    z = 5;
                }

                z = (-0.9744f) * z + 176.552f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //无名指根部
            else if (index == 3)
            {
                float z = angle.z;

                if (z > 80.0f)
                {
                    z = 80;
                }
                if (z < 5)
                {
                    z = 5;
                }

                z = (-0.9584f) * z + 176.892f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //小拇指
            else if (index == 4)
            {
                float z = angle.z;

                if (z > 80.0f)
                {
                    z = 80;
                }
                if (z < 5)
                {
                    z = 5;
                }

                z = (-1.01066656f) * z + 179.76334f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //1是大拇指骨第一关节
            else if (index == 5)
            {
                float x = angle.x;

                if (x > 20.0f)
                {
                    x = 20;
                }
                if (x < -5f)
                {
                    x = -5;
                }
                // Left thumb first joint: x -5 gives 1.0, so 100, and x 20 gives 89.84, so 8984.
                x = (3.5536f) * x + 18.768f;
                x = x * 100;
                mappingPWM = (int)x;
            }
            else
            {
                Debug.LogError(string.Format("1未知索引:{0}", index));
            }
        }
        else if (handType == HandType.RightHand)
        {
            //大拇指根部
            if (index == 0)
            {
                float z = angle.z;

                if (z > 0)
                {
                    z = 0;
                }
                if (z < -10)
                {
                    z = -10;
                }
                // Right thumb root uses a negative z range: z 0 gives 3354 and z -10 gives 1533.
                z = z * 1.821f + 33.54f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //食指根部
            else if (index == 1)
            {
                float z = angle.z;

                if (z > -5.0f)
                {
                    z = -5;
                }
                if (z < -85)
                {
                    z = -85;
                }

                // Right fingers share one formula over z -5 to -85, a mirror of the left. z -5
                // gives 173.83, about 17383, and z -85 gives 173.83 - 80 × 0.917 = 100.47, about
                // 10047.
                z = 173.83f + (z + 5) * 0.917f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //中指根部
            else if (index == 2)
            {
                float z = angle.z;

                if (z > -5.0f)
                {
                    z = -5;
                }
                if (z < -85)
                {
                    z = -85;
                }

                z = 173.83f + (z + 5) * 0.917f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //无名指根部
            else if (index == 3)
            {
                float z = angle.z;

                if (z > -5.0f)
                {
                    z = -5;
                }
                if (z < -85)
                {
                    z = -85;
                }

                z = 173.83f + (z + 5) * 0.917f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //小拇指
            else if (index == 4)
            {
                float z = angle.z;

                if (z > -5.0f)
                {
                    z = -5;
                }
                if (z < -85)
                {
                    z = -85;
                }

                z = 173.83f + (z + 5) * 0.917f;
                z = z * 100;
                mappingPWM = (int)z;
            }
            //大拇指骨第一关节
            else if (index == 5)
            {
                float x = angle.x;

                if (x > 15.0f)
                {
                    x = 15;
                }
                if (x < 0)
                {
                    x = 0;
                }
                // Right thumb first joint: x 0 gives 100, and x 15 gives 1 + 88.84 = 89.84, so
                // 8984, the same span as the left thumb.
                x = 1 + x * 5.9226665f;
                x = x * 100;
                mappingPWM = (int)x;
            }
            else
            {
                Debug.LogError(string.Format("2未知索引:{0}", index));
            }
        }
        else
        {
            Debug.Log(string.Format("未知类型:{0}", handType));
        }


        return mappingPWM;
    }

    public void AddOyDeviceInfo(string sn)
    {
        // A serial already present keeps its record unchanged. A new record starts in real-time
        // mode, left hand, hand ID 2 and modulus 2, so Update begins sending for it on every
        // second frame.
        if (!oyDeviceInfoDic.ContainsKey(sn))
        {
            OYDeviceInfo oyDeviceInfo = new OYDeviceInfo();
            oyDeviceInfo.handId = 2;
            oyDeviceInfo.modulus = 2;
            oyDeviceInfo.handType = HandType.LeftHand;
            oyDeviceInfo.driverModel = DriverModel.RealTime;
            oyDeviceInfo.isShowModel = false;
            oyDeviceInfo.curMotionIndex = 0;
            oyDeviceInfo.curDexterousHandMotion = dexterousHandMotions[0];
            oyDeviceInfoDic.Add(sn, oyDeviceInfo);
        }
    }

    public void RemoveOyDeviceInfo(string sn)
    {
        if (oyDeviceInfoDic.ContainsKey(sn))
        {
            // A replay left running would write the record back when its cycle moves on.
            RemoveAllCoroutine(sn);
            oyDeviceInfoDic.Remove(sn);
        }
    }

    public void AddCoroutine(string sn, Coroutine coroutine)
    {
        // Creates the serial's list on first use; later coroutines are appended to the same list.
        if (snCoroutineDic.ContainsKey(sn))
        {
            List<Coroutine> curList = snCoroutineDic[sn];
            curList.Add(coroutine);
        }
        else
        {
            List<Coroutine> list = new List<Coroutine>();
            list.Add(coroutine);
            snCoroutineDic.Add(sn, list);
        }
    }

    public void RemoveAllCoroutine(string sn)
    {
        // Stops every listed coroutine, then empties the list. A serial that never had one is only
        // logged.
        if (snCoroutineDic.ContainsKey(sn))
        {
            List<Coroutine> list = snCoroutineDic[sn];
            for (int i = 0; i < list.Count; i++)
            {
                StopCoroutine(list[i]);
            }
            list.Clear();
            snCoroutineDic[sn] = list;
        }
        else
        {
            Debug.Log("移除Coroutine-不存在设备:" + sn);
        }
    }

    /// <summary>
    /// 将short数值分割为高8位和低8位  小端模式    低数字在前，高数字在后
    /// </summary>
    public (byte highByte, byte lowByte) SplitShort(short value)
    {
        // Example: 2900 (0x0B54) gives low 0x54 and high 0x0B, and -1 gives 0xFF for both. The
        // tuple is returned high first, but callers read it by name.
        byte lowByte= (byte)(value & 0xFF);
        byte highByte= (byte)((value >> 8) & 0xFF);
        return (highByte, lowByte);
    }

    private byte SplitShort(short value, int type)
    {
        byte lowByte = (byte)(value & 0xFF);
        byte highByte = (byte)((value >> 8) & 0xFF);

        // Type 0 returns the low byte; any other value returns the high byte.
        if (type == 0)
        {
            return lowByte;
        }
        else if (type == 1)
        {
            return highByte;
        }
        else
        {
            return highByte;
        }
    }

    /// <summary>
    /// 计算数组LRC校验值
    /// </summary>
    /// <param name="buf">待发送数组</param>
    /// <param name="dataLen">要发送的数据长度</param>
    public byte CalculateLRC(byte[] buf, byte dataLen)
    {
        byte t = 0;
        // XOR of dataLen + 4 bytes starting at index 2: the hand ID, two command bytes, the length
        // byte and the data. With dataLen 0x12 it covers buf[2] to buf[23], so buf needs at least
        // dataLen + 6 bytes.
        for (int i = 0, j = 4 + dataLen; i < j; i++)
        {
            t ^= buf[2 + i];
        }
        return t;
    }

    public string CalculateLRC(string hex, byte dataLen)
    {
        if (hex == null)
        {
            return null;
        }
        // Each pair of hex digits becomes one byte. An odd trailing digit is dropped, and a
        // non-hex pair throws FormatException. The XOR range matches the byte overload, and the
        // result is returned as two uppercase hex digits.
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        // 计算校验和  
        byte t = 0;
        for (int i = 0, j = 4 + dataLen; i < j; i++)
        {
            t ^= bytes[2 + i];
        }
        return t.ToString("X2");
    }

    public static float ExtractFullRangePitch(Quaternion q)
    {
        float qx = q.x;
        float qy = q.y;
        float qz = q.z;
        float qw = q.w;

        // For a pure rotation by angle a about x, q = (sin a/2, 0, 0, cos a/2). These terms then
        // reduce to sin a and cos a, so Atan2 returns a, anywhere from -180 to 180 degrees.
        float sinr_cosp = 2.0f * (qw * qx - qy * qz);
        float cosr_cosp = 1.0f - 2.0f * (qx * qx + qz * qz);

        // rad -> deg
        return Mathf.Atan2(sinr_cosp, cosr_cosp) * Mathf.Rad2Deg;
    }
}
