namespace Bluetooth
{
    /// <summary>
    /// Containing raw 6-axis data
    /// </summary>
    public struct Raw6DOF
    {
        /// <summary>
        /// Units of timestamp and axes are not fixed here; they follow the device data.
        /// </summary>
        public double timestamp;
        public double accelX, accelY, accelZ;
        public double gyroX, gyroY, gyroZ;
    };
}
