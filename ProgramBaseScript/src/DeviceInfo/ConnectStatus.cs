/*
 * Three connection states, numbered from 0 for disconnected to 2 for connected.
 */
using UnityEngine;

namespace DeviceInfo
{
    public enum ConnectStatus
    {

        disconnect = 0,
        connecting = 1,
        connected = 2,
    }
}
