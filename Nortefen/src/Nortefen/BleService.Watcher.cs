namespace Nortefen
{
    public partial class BleService
    {
        /// <summary>
        /// Unhooks the watcher's handlers before stopping it, so its Stopped event does not start
        /// a new one. Does nothing before the first scan.
        /// </summary>
        public void StopBleDeviceWatcher()
        {
            if (deviceWatcher == null)
                return;

            deviceWatcher.Added -= DeviceWatcher_Added;
            deviceWatcher.Updated -= DeviceWatcher_Updated;
            deviceWatcher.Removed -= DeviceWatcher_Removed;
            deviceWatcher.Stopped -= DeviceWatcher_Stopped;

            deviceWatcher.Stop();
        }
    }
}
