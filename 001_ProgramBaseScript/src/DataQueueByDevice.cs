using System.Collections.Generic;

/// <summary>
/// Keeps one FIFO queue per device, keyed by device name.
/// </summary>
public class DataQueueByDevice<T>
{
    private const int QUEUE_MAX = 200;
    private const int DEVICE_AMOUNT_MAX = 20;
    /// <summary>
    /// Static, so one lock object is shared by every instance with the same T.
    /// </summary>
    private static readonly object locker = new object();

    private Dictionary<string, Queue<T>> _dataQueueByDevice;
    private Dictionary<string, Queue<T>> dataQueueByDevice
    {
        get { return _dataQueueByDevice; }
        set
        {
            _dataQueueByDevice = value;
        }
    }

    public DataQueueByDevice()
    {
        dataQueueByDevice = new Dictionary<string, Queue<T>>();
    }

    public void Enqueue(string deviceName, T data)
    {
        
    }

    public bool TryDequeue(string deviceName, out T data)
    {
        Queue<T> queue;
        // An unknown device and an empty queue are treated alike: false with default(T).
        if (dataQueueByDevice.TryGetValue(deviceName, out queue) && queue.Count > 0)
        {
            data = queue.Dequeue();
            return true;
        }
        else
        {
            data = default(T);
            return false;
        }
    }

    public bool TryDequeue(string deviceName, out T data, out int count)
    {
        data = default(T);
        count = 0;
        return false;
    }

}
