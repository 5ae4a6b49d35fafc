/// <summary>
/// 灵巧手设备信息，每个串口一份
/// </summary>
public class OYDeviceInfo
{
    /// <summary>
    /// No initializers, so a new info starts with zeros, false and a null motion.
    /// </summary>
    public byte handId;
    public int modulus;
    public HandType handType;
    public DriverModel driverModel;
    public bool isShowModel;
    public int curMotionIndex;
    public DexterousHandMotion curDexterousHandMotion;
    public bool isOYDevice;
}
