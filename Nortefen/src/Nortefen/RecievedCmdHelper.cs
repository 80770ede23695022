/*
 * Deserializes one incoming message into a CommandObject and chooses a BleService call by its
 * actionType. Parse and decode errors are not caught here and go back to the caller.
 */
using System;
using System.Text.Json;

namespace Nortefen
{
    // 전달 받는 Query 를 해석 + 액션 수행
    public class RecievedCmdHelper : IDisposable
    {
        BleService bleService;

        const string ACTION_START_SCAN = "startscan";
        const string ACTION_STOP_SCAN = "stopscan";
        const string ACTION_CONNECT = "connect";
        const string ACTION_WRITEDATA = "writedata";

        public RecievedCmdHelper(BleService bleService)
        {
            this.bleService = bleService;
        }

        public void RecievedMsgParse(string message)
        {
            var command = JsonSerializer.Deserialize<CommandObject>(message);

            // An actionType that matches no case, including null, falls through with no action.
            switch (command.actionType)
            {
                case ACTION_START_SCAN:
                    bleService.StartBleDeviceWatcher();
                    break;
                case ACTION_STOP_SCAN:
                    bleService.StopBleDeviceWatcher();
                    break;
                case ACTION_CONNECT:
                    bleService.Connect(command.deviceId, command.serviceId, command.characteristicIds);
                    break;
                case ACTION_WRITEDATA:
                    // Only the first characteristic id is used. The data field is Base64, so
                    // "AQI=" becomes the two bytes 01 02.
                    bleService.Write(command.deviceId, command.characteristicIds[0], Convert.FromBase64String(command.data));
                    break;
            }
        }

        /// <summary>
        /// After Dispose, any known action passed to RecievedMsgParse throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            bleService = null;
        }
    }
}
