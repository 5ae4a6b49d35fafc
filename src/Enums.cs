/// <summary>
/// 数据模式
/// </summary>
public enum DriverModel
{
    /// <summary>
    /// Null means no data mode selected.
    /// </summary>
    Null,
    RealTime,
    Record,
}

public enum HandType
{
    LeftHand,
    RightHand,
}

/// <summary>
/// 连接方式
/// </summary>
public enum SocketType
{
    TCP,
    UDP,
}
