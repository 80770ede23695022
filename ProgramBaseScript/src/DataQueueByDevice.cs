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

    /// <summary>
    /// Keeps at most QUEUE_MAX items per device, dropping the oldest, and at most DEVICE_AMOUNT_MAX
    /// devices; data for a device past that limit is dropped.
    /// </summary>
    public void Enqueue(string deviceName, T data)
    {
        lock (locker)
        {
            Queue<T> queue;
            if (!dataQueueByDevice.TryGetValue(deviceName, out queue))
            {
                if (dataQueueByDevice.Count >= DEVICE_AMOUNT_MAX)
                    return;
                queue = new Queue<T>();
                dataQueueByDevice.Add(deviceName, queue);
            }
            if (queue.Count >= QUEUE_MAX)
                queue.Dequeue();
            queue.Enqueue(data);
        }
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

    /// <summary>
    /// As TryDequeue, and count is how many items of that device remain.
    /// </summary>
    public bool TryDequeue(string deviceName, out T data, out int count)
    {
        lock (locker)
        {
            bool dequeued = TryDequeue(deviceName, out data);
            Queue<T> queue;
            count = dataQueueByDevice.TryGetValue(deviceName, out queue) ? queue.Count : 0;
            return dequeued;
        }
    }

}
