/*
 * Runs the control panel for two kinds of link: a TCP connection to a motion-data server through
 * MotionSourceManager, and serial ports through Driver_Lannorix and the DorbedexSerialPort
 * singleton. The serial-port dropdown is edited in place on that singleton's device add and remove
 * events. After each change, the caption, the connect button's text and the driver's current
 * device are recomputed from the selected port's open state. Status messages show one at a time
 * for two seconds and queue while one is visible, and the H key shows or hides the whole panel.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIManager_Lannorix : MonoBehaviour
{

    public GameObject totalPanel;

    public MotionSourceManager sourceManager;
    public InputField serverIpInputField;
    public InputField serverPortInputField;
    public Button socketConnectBtn;
    public Dropdown comDropdown;
    public Button portConnectBtn;
    private Text portConnectBtnText;
    public Button restartBtn;
    public Toggle handRotationRToggle;

    public Text tipsText;
    /// <summary>
    /// Holds messages that arrive while a tip is on screen; HideLog drains it one message at a
    /// time.
    /// </summary>
    private ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();

    // Start is called before the first frame update
    private void Start()
    {
        socketConnectBtn.onClick.AddListener(SocketConnectBtnEvent);
        portConnectBtn.onClick.AddListener(PortConnectBtnEvent);
        // The button's first child must carry the Text component, or the later text updates will
        // throw.
        portConnectBtnText = portConnectBtn.transform.GetChild(0).GetComponent<Text>();
        restartBtn.onClick.AddListener(RestartBtnEvent);
        comDropdown.onValueChanged.AddListener(OnComDropdownValueChangeEvent);
        handRotationRToggle.onValueChanged.AddListener(OnToggleValueChangeEvent);
        // Subscribed here and removed again in OnDestroy and OnApplicationQuit, so the singleton
        // holds no handler of a destroyed panel.
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent += this.RefreshComList;
    }
        // Update is called once per frame
    private void Update()
    {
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
    private void SocketConnectBtnEvent()
    {
        string ip = serverIpInputField.text;
        string port = serverPortInputField.text;
        if (ip.Length > 0 && port.Length > 0)
        {
            if (Common.IsValidIpAddress(ip) && Common.IsValidPort(port))
            {
                sourceManager.server_ip = ip;
                sourceManager.server_port = port;

                string clientIP = Common.GetLocalIP("192");
                sourceManager.client_ip = clientIP;
                string clientPort = string.Empty;

                // Up to five random ports in [2000, 60000) are tried, since Random.Range with ints
                // excludes its maximum. If all five are in use, clientPort stays empty,
                // client_port keeps whatever value it had, and Connect is still called.
                for (int i = 0; i < 5; i++)
                {
                    int randomPort = UnityEngine.Random.Range(2000, 60000);
                    bool isAvailable = Common.IsPortAvailable(randomPort, ProtocolType.Tcp);
                    if (isAvailable)
                    {
                        clientPort = randomPort.ToString();
                        sourceManager.client_port = clientPort;
                        break;
                    }
                }

                Debug.Log("serverIp:" + ip + "  serverPort:" + port + "  clientIp:" + clientIP + "  clientPort:" + clientPort);
                int conState = sourceManager.Connect(SocketType.TCP);
                // Only a return of 1 counts as success; any other value is reported as failure.
                if (conState == 1)
                {
                    this.ShowLog("MS数据广播(TCP)连接成功");
                }
                else
                {
                    this.ShowLog("MS数据广播(TCP)连接失败");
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
    private void PortConnectBtnEvent()
    {
        // With no ports listed, the click only refreshes the button text.
        if (comDropdown.options.Count > 0)
        {
            int curIndex = this.comDropdown.value;
            string curPortName = this.comDropdown.options[curIndex].text;
            bool isOpen = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(curPortName);
            if (isOpen)
            {
                Driver_Lannorix.Instance.CloseSeroalPortDevice(curPortName);
            }
            else
            {
                Driver_Lannorix.Instance.OpenSerialPortDevice(curPortName);
            }
        }
        
        // Run after opening or closing so that the button text and the driver's current device
        // follow the port's new state.
        this.RefreshComPortBtnText();
    }

    private void RefreshComList(string portName, int type)
    {
        // Type 0 adds the port and type 1 removes it; any other value only refreshes the caption
        // and button.
        if (type == 0)//新增
        {
            Dropdown.OptionData data = new Dropdown.OptionData();
            data.text = portName;
            this.comDropdown.options.Add(data);
        }
        else if (type == 1)//移除
        {
            int index = -1;
            // The loop does not stop at a match, so with duplicate names the last one is removed.
            for (int i = 0; i < this.comDropdown.options.Count; i++)
            {
                Dropdown.OptionData data = this.comDropdown.options[i];
                if (data.text == portName)
                {
                    index = i;
                }
            }
            if (index != -1)
            {
                this.comDropdown.options.Remove(this.comDropdown.options[index]);
                // The selection stays on its port, or moves back one when that port was the last.
                if (index < this.comDropdown.value || this.comDropdown.value == this.comDropdown.options.Count)
                {
                    // Example: with options A, B, C and C selected at value 2, removing A sets
                    // value 1, which is still C. Removing C instead leaves Count at 2, equal to
                    // the value, so the selection moves back to B.
                    this.comDropdown.SetValueWithoutNotify(this.comDropdown.value - 1);
                }
            }
        }
        // The options list is edited directly above, which does not redraw the caption, so the
        // caption is set here.
        this.RefreshComDropdownText();
        this.RefreshComPortBtnText();
    }

    //下拉列表值改变的时候，改变btn的文本显示，同时确定下拉列表值，还要处理btn的接口，改变串口信息
    private void OnComDropdownValueChangeEvent(int curValue)
    {
        Debug.Log("串口列表值改变事件:" + curValue);
        // The text written below is written again by RefreshComPortBtnText, which also sets the
        // driver's current device.
        string curPortName = this.comDropdown.options[curValue].text;
        bool isOpen = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(curPortName);
        if (isOpen)
        {
            portConnectBtnText.text = "断开连接";
        }
        else
        {
            portConnectBtnText.text = "连接设备";
        }

        this.RefreshComDropdownText();
        this.RefreshComPortBtnText();
    }

    private void RefreshComPortBtnText()
    {
        if (comDropdown.options.Count > 0)
        {
            int curIndex = this.comDropdown.value;
            string curPortName = this.comDropdown.options[curIndex].text;
            bool isOpen = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(curPortName);
            if (isOpen)
            {
                portConnectBtnText.text = "断开连接";
                // The driver's current device is the selected port only while that port is open;
                // otherwise it is set to an empty string.
                Driver_Lannorix.Instance.SetCurDevice(curPortName);
            }
            else
            {
                portConnectBtnText.text = "连接设备";
                Driver_Lannorix.Instance.SetCurDevice(string.Empty);
            }
        }
        else
        {
            portConnectBtnText.text = "连接设备";
            Driver_Lannorix.Instance.SetCurDevice(string.Empty);
        }
    }

    private void RestartBtnEvent()
    {
       
        if (comDropdown.options.Count > 0)
        {
            int curIndex = this.comDropdown.value;
            string curPortName = this.comDropdown.options[curIndex].text;
            bool isOpen = Singleton<DorbedexSerialPort>.Instance.GetSerialPortState(curPortName);
            // A restart is sent only to an open port; otherwise the click does nothing.
            if(isOpen)
            {
                Driver_Lannorix.Instance.RestartController(curPortName);
            }
        }
        else
        {

        }
    }

    private void OnToggleValueChangeEvent(bool isOn)
    {
        Driver_Lannorix.Instance.SetHandRotationToggle(isOn);
    }

    private void RefreshComDropdownText()
    {
        if (comDropdown.options.Count > 0)
        {
            int curIndex = this.comDropdown.value;
            this.comDropdown.captionText.text = this.comDropdown.options[curIndex].text;
        }
        else
        {
            this.comDropdown.captionText.text = "";
        }
    }


    #region log显示处理逻辑
    /// <summary>
    /// A visible tip means a message is still on screen, so the new one waits in the queue;
    /// otherwise it shows now and HideLog runs two seconds later.
    /// </summary>
    public void ShowLog(string log)
    {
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
    private void HideLog()
    {
        tipsText.gameObject.SetActive(false);
        // Showing the next queued message schedules another HideLog, so queued messages play one
        // after another, each for two seconds.
        if (logQueue.TryDequeue(out string log))
        {
            ShowLog(log);
        }
    }
    #endregion

    private void OnApplicationQuit()
    {
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent -= this.RefreshComList;
        CancelInvoke(nameof(this.RefreshComList));
    }
    private void OnDestroy()
    {
        // Removes the handler so the singleton, which outlives this component, stops calling
        // RefreshComList on it.
        Singleton<DorbedexSerialPort>.Instance.deviceChangeEvent -= this.RefreshComList;
    }
}
