using System.Timers;

/// <summary>
/// Wraps System.Timers.Timer, whose Elapsed handler runs on a thread-pool thread, not the Unity
/// main thread.
/// </summary>
public class UniversalTimer
{

    private System.Timers.Timer timer;

    public UniversalTimer(ElapsedEventHandler elapsedEventHandler, double interval)
    {
        SetTimer(elapsedEventHandler, interval, true);
    }

    public UniversalTimer(ElapsedEventHandler elapsedEventHandler, double interval, bool autoReset)
    {
        SetTimer(elapsedEventHandler, interval, autoReset);
    }

    ~UniversalTimer()
    {
        // Finalizer cleanup only; call DestoryTimer explicitly for deterministic release.
        DestoryTimer();
    }

    private void SetTimer(ElapsedEventHandler elapsedEventHandler, double interval, bool autoReset)
    {
        this.timer = new System.Timers.Timer(interval);
        this.timer.Elapsed += elapsedEventHandler;
        this.timer.AutoReset = autoReset;
    }
    public void SetLoop(bool isLoop)
    {
        this.timer.AutoReset = isLoop;
    }
    public void StartTimer()
    {
        this.timer.Enabled = true;
        this.timer.Start();
    }
    public void StopTimer()
    {
        this.timer.Stop();
    }
    public void ResetTimer()
    {
        // Stop then Start restarts the countdown from zero.
        this.timer.Stop();
        this.timer.Start();
    }

    public void SetTimerInterval(double interval)
    {
        bool isEnabled = this.timer.Enabled;
        // Start then Stop also drops the countdown of a one-shot timer that has fired, which a
        // new interval would otherwise arm again.
        this.timer.Start();
        this.timer.Stop();
        this.timer.Interval = interval;
        // Only a running timer is restarted; the new interval counts from the restart, not from
        // the previous tick.
        if (isEnabled)
        {
            this.timer.Start();
        }
    }

    public void DestoryTimer()
    {
        if (this.timer != null)
        {
            this.timer.Dispose();
            this.timer.Close();
            // After this, any other method on the instance throws because timer is null.
            this.timer = null;
        }
    }
}
