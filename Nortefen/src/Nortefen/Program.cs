/*
 * Bridges a pair of named pipes to a BLE service: commands read from one pipe are parsed and
 * carried out on the BLE service, and BLE events are turned into messages written to the other
 * pipe. Main builds both pipe clients and the helpers, attaches the event handlers, connects the
 * write pipe and then the read pipe, and then runs the read loop on its own thread. The event
 * handlers share one write pipe and send through a single locked method.
 */
using System;
using System.IO.Pipes;
using System.Text.Json;

namespace Nortefen
{
    class Program
    {
        const string PIPE_NAME_IN = "zble_serverout";
        const string PIPE_NAME_OUT = "zble_serverin";

        static SendedCmdHelper _sendedCmdHelper;

        public static NamedPipeClient Pipeclient_write;
        static NamedPipeClient _pipeClient_read;

        static BleService _bleService;
        static RecievedCmdHelper _commandHelper;
        /// <summary>
        /// Guards Pipeclient_write so that messages from different event handlers are written one
        /// at a time and never interleave.
        /// </summary>
        static object _lockForSendLoop = new object();
        const int _queueMaxCount = 800;

        static void Main(string[] args)
        {
            Pipeclient_write = new NamedPipeClient(PIPE_NAME_OUT, PipeDirection.Out);
            _pipeClient_read = new NamedPipeClient(PIPE_NAME_IN, PipeDirection.In);

            _bleService = new BleService();
            _sendedCmdHelper = new SendedCmdHelper();

            // events from bleService
            _bleService.Event_DevieceFounded += OnDevieceFounded;
            _bleService.Event_DevieceRemoved += OnDevieceRemoved;
            _bleService.Event_DeviceConnected += OnDeviceConnected;
            _bleService.Event_DeviceDisconnected += OnDeviceDisconnected;
            _bleService.Event_CharacteristicChanged += OnCharacteristicChanged;

            Pipeclient_write.Connect();
            _pipeClient_read.Connect();

            // Main returns only when ReadLoop ends, which happens once the read pipe no longer
            // reports a connection.
            ReadLoop();
        }

        static void ReadLoop()
        {
            // Built here, after _bleService exists, because every parsed command is carried out on
            // that instance.
            _commandHelper = new RecievedCmdHelper(_bleService);

            // The connection state is checked before each read, so the loop stops after the read
            // in progress when the pipe drops.
            while (_pipeClient_read.isConnected)
            {
                var message = _pipeClient_read.ReadMessage();
                // Empty reads are skipped rather than parsed, since deserializing an empty string
                // throws. A malformed command is dropped, and the next one is read.
                if (!string.IsNullOrEmpty(message))
                {
                    // The filter covers the failures parsing can raise: bad JSON, Base64 that
                    // won't decode, a body of "null" that deserializes to null, and a writedata
                    // command with an empty characteristicIds array. Any other exception still
                    // ends the loop and Main.
                    try
                    {
                        _commandHelper.RecievedMsgParse(message);
                    }
                    catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentException
                                              || e is NullReferenceException || e is IndexOutOfRangeException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each handler below turns one BLE event into a message string through _sendedCmdHelper
        /// and passes it to SendMessage.
        /// </summary>
        static void OnDevieceFounded(string deviceId, string deviceName)
        {
            SendMessage(_sendedCmdHelper.DeviceFound(deviceId, deviceName));
        }

        static void OnDevieceRemoved(string deviceId)
        {
            SendMessage(_sendedCmdHelper.DeviceRemove(deviceId));
        }

        static void OnDeviceConnected(string deviceId)
        {
            SendMessage(_sendedCmdHelper.DeviceConnected(deviceId));
        }

        static void OnDeviceDisconnected(string deviceId)
        {
            SendMessage(_sendedCmdHelper.DeviceDisconnected(deviceId));
        }

        static void OnCharacteristicChanged(string deviceId, string characteristicId, byte[] data)
        {
            SendMessage(_sendedCmdHelper.RegisteredValueChanged(deviceId, characteristicId, data));
        }

        /// <summary>
        /// Every outgoing message goes through this method, so the lock covers all writes to the
        /// pipe.
        /// </summary>
        static void SendMessage(string message)
        {
            lock (_lockForSendLoop)
            {
                Pipeclient_write.SendMessage(message);
            }
        }
    }
}
