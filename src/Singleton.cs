/// <summary>
/// Lazily creates one shared T per closed generic type; the second null check inside the lock stops
/// two threads that both saw null from each creating an instance.
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T _instance = default(T);
    private static object _lock = new object();

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                    }
                }
            }
            return _instance;
        }
    }
}
