/*
 * Drives the setup panel. It sets up a UDP connection to the motion source, and for each serial
 * port it opens the port and binds it to one of the DeviceBinding_OY entries with its frame rate,
 * driver model and hand settings. Start wires the controls, listens to DorbedexSerialPort for
 * ports coming and going so it can edit the port dropdown, and refreshes the device list from
 * MotionSourceManager every second. Choosing a port either shows the settings stored for an open
 * port or resets the controls to defaults. Each settings change is sent to Driver_OY or to the
 * chosen binding for the current port. ShowLog shows short messages one at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.Concurrent;

public class UIManager_OY : MonoBehaviour
{
    public static UIManager_OY Instance;
    public GameObject totalPanel;

    public MotionSourceManager sourceManager;

    public Dropdown socketDropdown;
    public InputField serverIpInputField;
    public InputField serverPortInputField;
    public InputField clientIpInputField;
    public InputField clientPortInputField;
    public Button socketConnectBtn;


    public Dropdown comDropdown;
    public Button portConnectBtn;
    Text portConnectBtnText;

    public Dropdown frameRateDropdown;
    public Dropdown driverModelDropdown;
    public Dropdown deviceDropdown;
    public Dropdown handDropdown;


    /// <summary>
    /// Indexed by deviceDropdown.value. curDevice starts as the first entry.
    /// </summary>
    public DeviceBinding_OY[] devices;
    [HideInInspector]
    public DeviceBinding_OY curDevice;

    public DexterousHandMotion[] dexterousHandMotions;

    public Button autoShowBtn;

    public Text tipsText;
    /// <summary>
    /// Messages waiting while another tip is on screen.
    /// </summary>
    ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        socketConnectBtn.onClick.AddListener(SocketConnectBtnEvent);
        portConnectBtn.onClick.AddListener(PortConnectBtnEvent);

        portConnectBtnText = portConnectBtn.transform.GetChild(0).GetComponent<Text>();

        comDropdown.onValueChanged.AddListener(OnComDropdownValueChangeEvent);
        frameRateDropdown.onValueChanged.AddListener(OnFrameRateDropdownValueChangeEvent);
        driverModelDropdown.onValueChanged.AddListener(OnDriverModelChangeEvent);
        deviceDropdown.onValueChanged.AddListener(OnMsDeviceDropdownChangeEvent);
        handDropdown.onValueChanged.AddListener(OnHandChangeEvent);
        autoShowBtn.onClick.AddListener(OnAutoShowBtnEvent);

        // The subscription is removed in OnDestroy and OnApplicationQuit, so the singleton does not
        // call into a destroyed panel.
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent += RefreshComList;
        // The first refresh runs after 0.5 s, then once a second. It is cancelled in
        // OnApplicationQuit.
        InvokeRepeating("RefreshDeviceList", 0.5f, 1f);

        curDevice = devices[0];

        InitUI_Socket();
    }

    void Update()
    {
        // H toggles the whole panel.
        if (Input.GetKeyDown(KeyCode.H))
        {
            if (totalPanel.activeInHierarchy)
            {
                totalPanel.SetActive(false);
            }
            else
            {
                totalPanel.SetActive(true);
            }
        }
    }

    #region Socket
    void InitUI_Socket()
    {

        // The socket type is fixed at option 1 and locked.
        socketDropdown.value = 1;
        socketDropdown.interactable = false;

        string localIp = Common.GetLocalIP("192");
        serverIpInputField.text = localIp;
        serverPortInputField.text = "9999";

        string avaliablePort = "8888";
        // Up to five random ports from 2000 to 59999 are tried, since Random.Range excludes the
        // int maximum, and the first free UDP port is used. If all five are taken the field shows
        // 8888 and sourceManager.client_port is not set here. Connecting later copies the field
        // value anyway.
        for (int i = 0; i < 5; i++)
        {
            int randomPort = UnityEngine.Random.Range(2000, 60000);
            var isCanUse = Common.IsPortAvailable(randomPort, ProtocolType.Udp);

            if (isCanUse)
            {
                avaliablePort = randomPort.ToString();
                sourceManager.client_port = avaliablePort;
                break;
            }
        }

        clientIpInputField.text = localIp;
        clientPortInputField.text = avaliablePort;

    }

    void SocketConnectBtnEvent()
    {
        var serverIp = serverIpInputField.text;
        var serverPort = serverPortInputField.text;

        var clientIp = clientIpInputField.text;
        var clientPort = clientPortInputField.text;

        // Only the server fields are checked for emptiness here. All four fields are then checked
        // by the validators.
        if (serverIp.Length > 0 && serverPort.Length > 0)
        {
            if (Common.IsValidIpAddress(serverIp) && Common.IsValidPort(serverPort) &&
                Common.IsValidIpAddress(clientIp) && Common.IsValidPort(clientPort))
            {
                sourceManager.server_ip = serverIp;
                sourceManager.server_port = serverPort;
                sourceManager.client_ip = clientIp;
                sourceManager.client_port = clientPort;
                Debug.Log($"serverIp:{serverIp}  serverPort:{serverPort}  clientIp:{clientIp}  clientPort:{clientPort}");
                var result = sourceManager.Connect(SocketType.UDP);

                // Connect returns 1 on success and -2 when already connected. Anything else is
                // reported as a failure.
                if (result == 1)
                {
                    ShowLog($"MS(UDP)连接成功");
                }
                else if (result == -2)
                {
                    ShowLog($"MS(UDP)已连接");
                }
                else
                {
                    ShowLog($"MS(UDP)连接失败");
                }
            }
            else
            {
                ShowLog("请输入正确的ip和端口号");
            }
        }
        else
        {
            ShowLog("请输入ip和端口号");
        }
    }
    #endregion

    #region comport

    void PortConnectBtnEvent()
    {
        if (comDropdown.options.Count > 0)
        {
            int comIndex = comDropdown.value;
            string portName = comDropdown.options[comIndex].text;
            // The open state decides whether the button closes the port or opens it.
            bool connectState = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(portName);

            var device = devices[deviceDropdown.value];
            if (connectState)
            {
                // On close, the binding chosen in the device dropdown drops the port first, and
                // then Driver_OY forgets it.
                var isHandled = Driver_OY.Instance.CloseSeroalPortDevice(portName);
                if (isHandled)
                {
                    ShowLog($"关闭设备成功");
                    RemoveDevice();

                    Driver_OY.Instance.RemoveDevice(portName);
                }
                else
                {
                    ShowLog("关闭设备失败");
                }
            }
            else
            {
                device.isOYDev = false;
                var isHandled = Driver_OY.Instance.OpenSerialPortDevice(portName, device);
                if (isHandled)
                {
                    ShowLog($"打开设备成功");
                    // SetDeviceConfig copies the current dropdown values into the binding before
                    // Driver_OY registers it.
                    SetDeviceConfig();

                    Driver_OY.Instance.AddOrUpdateDevice(portName, device);
                }
                else
                {
                    ShowLog("打开设备失败，可能被占用");
                }
            }
        }

        // Runs on every click, even when there are no ports, so the label and Driver_OY's current
        // device match the result.
        RefreshComPortBtnText();
    }

    void SetDeviceConfig()
    {
        int comIndex = comDropdown.value;
        string portName = comDropdown.options[comIndex].text;

        DeviceBinding_OY device = devices[deviceDropdown.value];

        int driverModelIndex = driverModelDropdown.value;
        int frameRateIndex = frameRateDropdown.value;

        int handIndex = handDropdown.value;

        // The port entry is added first, and each setter after it is keyed by the same port name.
        device.AddOyDeviceInfo(portName);
        device.SetModulus(portName, frameRateIndex);
        device.SetDriverModel(portName, driverModelIndex);
        device.SetHandType(portName, handIndex);
    }

    void RemoveDevice()
    {
        int comIndex = comDropdown.value;
        string portName = comDropdown.options[comIndex].text;
        DeviceBinding_OY device = devices[deviceDropdown.value];

        device.RemoveOyDeviceInfo(portName);
    }

    void RefreshComList(string portName, int type)
    {
        // type 0 means a port was plugged in and 1 means it was pulled out, as raised by
        // DorbedexSerialPort.
        if (type == 0)//insert
        {
            // A new port is appended at the end, so the current selection index stays valid.
            Dropdown.OptionData optionData = new Dropdown.OptionData();
            optionData.text = portName;

            comDropdown.options.Add(optionData);


        }
        else if (type == 1)
        {
            // If a name appears more than once, the last match is removed.
            int index = -1;
            for (int i = 0; i < comDropdown.options.Count; i++)
            {
                var op = comDropdown.options[i];
                if (op.text == portName)
                {
                    index = i;
                }
            }
            if (index != -1)
            {
                comDropdown.options.Remove(comDropdown.options[index]);
                // The selection stays on its port, or moves back one when that port was the last.
                if (index < comDropdown.value || comDropdown.value == comDropdown.options.Count)
                {
                    // Example: with COM1, COM2, COM3 and COM3 selected (value 2), removing COM1
                    // moves the value to 1, still COM3. Removing COM3 instead leaves two options,
                    // and value 2 equals the count, so the value moves to 1, which is COM2.
                    comDropdown.SetValueWithoutNotify(comDropdown.value - 1);
                }
            }


        }


        // The options list is edited directly, so the caption and button label are refreshed here.
        RefreshComDropdownText();
        RefreshComPortBtnText();
    }

    void OnComDropdownValueChangeEvent(int curValue)
    {
        Debug.Log("串口列表值改变事件:" + curValue);

        // curValue must be a valid option index.
        string portName = comDropdown.options[curValue].text;
        bool connectState = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(portName);
        Debug.Log("串口:" + portName + "  连接状态:" + connectState);
        if (connectState)
        {
            portConnectBtnText.text = "断开连接";
        }
        else
        {
            portConnectBtnText.text = "连接设备";
        }
        RefreshComDropdownText();
        RefreshComPortBtnText();

        if (connectState)
        {
            var device = Driver_OY.Instance.GetDeviceBinding_OY(portName);
            if (device != null)
            {
                curDevice = device;

                // Found by reference comparison. If no match is found, -1 leaves the device
                // dropdown unchanged in RefreshUI.
                int deviceIndex = -1;
                for (int i = 0; i < devices.Length; i++)
                {
                    if (device == devices[i])
                    {
                        deviceIndex = i;
                        break;
                    }
                }

                RefreshUI(device.GetFrame(portName), device.GetDriverModel(portName), device.GetHandType(portName), deviceIndex);
            }
            else
            {
                Debug.Log("portName:" + portName + "  绑定Dorbedex设备为null");
            }
        }
        else
        {
            // A closed port shows defaults: frame rate option 4 and 0 for the other dropdowns, set
            // without firing their listeners.
            InitUI();
        }

    }

    void RefreshComPortBtnText()
    {
        if (comDropdown.options.Count > 0)
        {
            int comIndex = comDropdown.value;
            string portName = comDropdown.options[comIndex].text;
            bool connectState = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(portName);
            if (connectState)
            {
                portConnectBtnText.text = "断开连接";
                // Driver_OY's current device follows the selected port when it is open and is set
                // to empty otherwise.
                Driver_OY.Instance.SetCurDevice(portName);
            }
            else
            {
                portConnectBtnText.text = "连接设备";
                Driver_OY.Instance.SetCurDevice(string.Empty);
            }
        }
        else
        {
            portConnectBtnText.text = "连接设备";
            Driver_OY.Instance.SetCurDevice(string.Empty);
        }


    }

    void RefreshComDropdownText()
    {
        if (comDropdown.options.Count > 0)
        {
            int curIndex = comDropdown.value;
            comDropdown.captionText.text = comDropdown.options[curIndex].text;
        }
        else
        {
            comDropdown.captionText.text = "";
        }
    }

    #endregion

    void OnFrameRateDropdownValueChangeEvent(int curValue)
    {
        string com = GetCurComPort();
        Driver_OY.Instance.SetModulus(com, curValue);
    }

    void OnDriverModelChangeEvent(int curValue)
    {
        Debug.Log("OnDriverModelChangeEvent:" + curValue);
        string com = GetCurComPort();
        if (com == string.Empty) return;
        // Model 0 shows the parent objects of the device and hand rows, and model 1 hides them.
        // Other values change nothing.
        if (curValue == 0)
        {
            deviceDropdown.gameObject.transform.parent.gameObject.SetActive(true);
            handDropdown.gameObject.transform.parent.gameObject.SetActive(true);
            Driver_OY.Instance.SetDriverModel(com, curValue);
        }
        else if (curValue == 1)
        {
            deviceDropdown.gameObject.transform.parent.gameObject.SetActive(false);
            handDropdown.gameObject.transform.parent.gameObject.SetActive(false);
            Driver_OY.Instance.SetDriverModel(com, curValue);
        }
    }

    void OnMsDeviceDropdownChangeEvent(int curValue)
    {
        string com = comDropdown.options[comDropdown.value].text;
        bool serialState = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(com);
        // Only an open port is rebound.
        if (serialState)
        {
            curDevice = devices[deviceDropdown.value];
            Debug.Log("当前ms设备:" + curDevice.name);
            // The port is removed from every binding before it is added to the chosen one, so one
            // binding holds it at a time. SetDeviceConfig then re-applies the current settings to
            // that binding.
            foreach (var device in devices)
            {
                device.RemoveOyDeviceInfo(com);
            }
            Driver_OY.Instance.AddOrUpdateDevice(com, curDevice);
            SetDeviceConfig();
        }
    }

    void RefreshDeviceList()
    {
        var names = MotionSourceManager.Instance.GetActorNameList();
        if (names == null) return;
        var options = deviceDropdown.options;
        if (options == null) return;
        // The list is rebuilt only when the count changes. Otherwise names are updated in place,
        // which keeps the current selection.
        if (options.Count != names.Length)
        {
            var list = new List<Dropdown.OptionData>();
            for (int i = 0; i < names.Length; i++)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData();
                optionData.text = names[i];
                list.Add(optionData);
            }
            deviceDropdown.options = list;
        }
        else
        {

            for (int i = 0; i < names.Length; i++)
            {
                options[i].text = names[i];
            }
        }

        int curvalue = deviceDropdown.value;
        // The caption is rewritten on each refresh so a renamed entry shows its new name.
        deviceDropdown.captionText.text = deviceDropdown.options[curvalue].text;


    }

    void OnHandChangeEvent(int curValue)
    {
        string com = GetCurComPort();
        if (com == string.Empty) return;
        Debug.Log("左右手改变:" + curValue);

        // Hand type is set on the binding chosen in the device dropdown, not through Driver_OY.
        DeviceBinding_OY device = devices[deviceDropdown.value];
        device.SetHandType(com, curValue);
    }

    void OnAutoShowBtnEvent()
    {
        string com = GetCurComPort();
        Driver_OY.Instance.SetShowModel(com);
    }



    void InitUI()
    {
        frameRateDropdown.SetValueWithoutNotify(4);
        driverModelDropdown.SetValueWithoutNotify(0);

        handDropdown.SetValueWithoutNotify(0);
        deviceDropdown.SetValueWithoutNotify(0);


    }

    void RefreshUI(int framRateUI, int driverModelUI, int handTypeUI, int deviceUI)
    {
        Debug.Log("framRateUI:" + framRateUI + "  driverModelUI:" + driverModelUI + "  handTypeUI:" + handTypeUI + "  deviceUI:" + deviceUI);
        // A negative value leaves that dropdown unchanged.
        if (framRateUI >= 0)
            frameRateDropdown.SetValueWithoutNotify(framRateUI);

        if (driverModelUI >= 0)
        {
            // Set through value, so when the model differs from the current one,
            // OnDriverModelChangeEvent fires, shows or hides the rows and sends the model to
            // Driver_OY. The other dropdowns use SetValueWithoutNotify and send nothing.
            driverModelDropdown.value = driverModelUI;
        }

        if (handTypeUI >= 0)
            handDropdown.SetValueWithoutNotify(handTypeUI);

        if (deviceUI >= 0)
            deviceDropdown.SetValueWithoutNotify(deviceUI);
    }

    public string GetCurComPort()
    {
        string com = string.Empty;
        // An empty string means there is no port, and handlers use it to skip their work.
        if (comDropdown.options.Count > 0)
        {
            int comIndex = comDropdown.value;
            com = comDropdown.options[comIndex].text;
        }
        return com;
    }



    public void ShowLog(string log)
    {
        // While a tip is showing, new messages are queued, and each message stays on screen for 2
        // s.
        if (tipsText.gameObject.activeInHierarchy)
        {
            logQueue.Enqueue(log);
        }
        else
        {
            tipsText.gameObject.SetActive(true);
            tipsText.text = log;

            Invoke("HideLog", 2f);
        }
    }

    void HideLog()
    {
        tipsText.gameObject.SetActive(false);
        string log;
        // The tip is hidden first so ShowLog can show the queued message at once. Example: three
        // messages sent together are shown in turn over about 6 s.
        if (logQueue.TryDequeue(out log))
        {
            ShowLog(log);
        }
    }

    void OnApplicationQuit()
    {
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent -= RefreshComList;
        // The repeating device-list refresh is also stopped at quit.
        CancelInvoke("RefreshDeviceList");
    }

    void OnDestroy()
    {
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent -= RefreshComList;
    }


}
