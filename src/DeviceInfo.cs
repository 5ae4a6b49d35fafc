/// <summary>
/// 设备信息接口
/// </summary>
interface IDeviceInfo
{
    string deviceId
    {
        get;
        set;
    }

    DataManager dataManager
    {
        get;
        set;
    }
}

/// <summary>
/// NULL is the first member, so it is the default value of a DeviceType field.
/// </summary>
public enum DeviceType
{
    NULL,
    OYMotion,
}
