/*
 * Drives zbletool end to end through ZBleHost. Each test writes a device file of made-up sensors,
 * sends commands built with CommandBuilder, and checks either the replies in the order they arrive
 * or the lines zbletool prints to standard error. The last tests call StreamString,
 * RecievedCmdHelper and CommandBuilder directly, without starting zbletool.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Nortefen.Tests
{
    public class ZBleToolTests
    {
        const string Service = "a55c1822-d988-4167-b1aa-967ba734ede6";
        const string ControlPoint = "a55c0001-d988-4167-b1aa-967ba734ede6";
        const string Rotation = "a55c0004-d988-4167-b1aa-967ba734ede6";

        /// <summary>
        /// Builds one sensor with the service and its two characteristics. "connectable":true is
        /// added unless extra already sets connectable. A non-empty extra must end with a comma,
        /// because the services key follows it directly.
        /// </summary>
        static string Sensor(string id, string name, string extra = "") =>
            "{\"id\":\"" + id + "\",\"name\":\"" + name + "\"," + (extra.Contains("connectable") ? "" : "\"connectable\":true,") + extra +
            "\"services\":[{\"uuid\":\"" + Service + "\",\"characteristics\":[" +
            "{\"uuid\":\"" + ControlPoint + "\",\"properties\":[\"Notify\",\"Write\"]}," +
            "{\"uuid\":\"" + Rotation + "\",\"properties\":[\"Notify\"]}]}]}";

        /// <summary>
        /// A connect command that asks for both characteristics of the service.
        /// </summary>
        static CommandBuilder Connect(string id) =>
            new CommandBuilder().AddactionType("connect").AddDeviceId(id).AddServiceId(Service).AddCharIds(new[] { ControlPoint, Rotation });

        [Fact]
        public void PipesCarryUtf16MessagesBothWays()
        {
            // The name holds a non-ASCII character, so the round trip shows that the text is not
            // narrowed on the way.
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-ü1") + "]");
            host.Send(new CommandBuilder().AddactionType("startscan"));
            var found = host.Next();
            Assert.Equal("founded", found.actionType);
            Assert.Equal(new[] { "Gardetia-ü1" }, found.args);
        }

        [Fact]
        public void StartScanReportsNamedConnectableDevicesAndTheirChanges()
        {
            // s2 has an empty name and is never reported. s3 turns connectable only after 300 ms,
            // so it comes after s4. s4 leaves after 600 ms.
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01") + "," + Sensor("s2", "") + "," +
                Sensor("s3", "Gardetia-03", "\"connectable\":null,\"connectableAfterMs\":300,") + "," +
                Sensor("s4", "Kapture-04", "\"leavesAfterMs\":600,") + "]");
            host.Send(new CommandBuilder().AddactionType("startscan"));
            Assert.Equal(("founded", "s1", "Gardetia-01"), Tuple(host.Next()));
            Assert.Equal(("founded", "s4", "Kapture-04"), Tuple(host.Next()));
            Assert.Equal(("founded", "s3", "Gardetia-03"), Tuple(host.Next()));
            Assert.Equal(("removed", "s4", null), Tuple(host.Next()));

            // Starting the scan again first reports the devices still listed as removed, s3 and
            // then s1. Then s1, which is connectable at once, is found anew.
            host.Send(new CommandBuilder().AddactionType("startscan"));
            Assert.Equal(("removed", "s3", null), Tuple(host.Next()));
            Assert.Equal(("removed", "s1", null), Tuple(host.Next()));
            Assert.Equal(("founded", "s1", "Gardetia-01"), Tuple(host.Next()));
        }

        [Fact]
        public void StopScanStopsTheWatcherAndIsHarmlessFirst()
        {
            // Stopping before any scan must not end the tool. Stopping before the 300 ms delay has
            // passed means nothing is ever reported.
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01", "\"connectableAfterMs\":300,") + "]");
            host.Send(new CommandBuilder().AddactionType("stopscan"));
            host.Send(new CommandBuilder().AddactionType("startscan"));
            host.Send(new CommandBuilder().AddactionType("stopscan"));
            Assert.Null(host.Next(800));
            Assert.False(host.Process.HasExited);
        }

        [Fact]
        public void ConnectSubscribesAndAnswersConnected_UnknownDeviceGetsNoAnswer()
        {
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01") + "]");
            // An unknown id gets no reply at all.
            host.Send(Connect("nobody"));
            Assert.Null(host.Next(500));
            host.Send(Connect("s1"));
            // The second connect to the same device draws no second "connected", as the final
            // empty wait shows.
            host.Send(Connect("s1"));
            Assert.Equal(("connected", "s1", null), Tuple(host.Next()));
            // The subscription shows only on standard error.
            Assert.True(host.WaitForStderr("subscribe s1 " + Rotation + " Notify"));
            Assert.Null(host.Next(1000));
        }

        [Fact]
        public void NotificationsComeBackAsRegisteredWithBase64Data()
        {
            // One notification is queued on the control point. It arrives after "connected" as a
            // "registered" message whose data is the raw bytes in Base64.
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01",
                "\"notifications\":[{\"characteristic\":\"" + ControlPoint + "\",\"hex\":\"0d4b\"}],") + "]");
            host.Send(Connect("s1"));
            Assert.Equal("connected", host.Next().actionType);
            var registered = host.Next();
            Assert.Equal(("registered", "s1"), (registered.actionType, registered.deviceId));
            Assert.Equal(new[] { ControlPoint }, registered.characteristicIds);
            Assert.Equal(new byte[] { 0x0d, 0x4b }, Convert.FromBase64String(registered.data));
        }

        [Fact]
        public void WriteDataWritesToTheFirstCharacteristic()
        {
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01") + "]");
            host.Send(Connect("s1"));
            Assert.Equal("connected", host.Next().actionType);
            host.Send(new CommandBuilder().AddactionType("writedata").AddDeviceId("s1").AddData(new byte[] { 0x0d, 0x00 }));
            // Only this second command names characteristics. The write is expected on the first
            // of them, ControlPoint, with its bytes printed as hex.
            host.Send(new CommandBuilder().AddactionType("writedata").AddDeviceId("s1")
                .AddCharIds(new[] { ControlPoint, Rotation }).AddData(new byte[] { 0x0d, 0x00 }));
            Assert.True(host.WaitForStderr("write s1 " + ControlPoint + " 0d00"));
        }

        [Fact]
        public void ADroppedLinkIsReportedDisconnected()
        {
            // dropsAfterLast ends the link once the last notification is sent, and the tool
            // reports that as "disconnected".
            using var host = new ZBleHost("[" + Sensor("s1", "Gardetia-01",
                "\"dropsAfterLast\":true,\"notifications\":[{\"characteristic\":\"" + Rotation + "\",\"hex\":\"00\"}],") + "]");
            host.Send(Connect("s1"));
            Assert.Equal("connected", host.Next().actionType);
            Assert.Equal("registered", host.Next().actionType);
            Assert.Equal(("disconnected", "s1", null), Tuple(host.Next()));
        }

        [Fact]
        public void StreamString_CarriesAMessageLongerThan255Bytes()
        {
            var stream = new MemoryStream();
            // 200 'é' characters take 400 bytes at two bytes each. 400 is 1 × 256 + 144, so the
            // first two bytes, high byte first, show a length that needs more than one byte.
            string message = new string('é', 200);
            new NamedPipeClient.StreamString(stream).WriteString(message);
            Assert.Equal(new byte[] { 1, 144 }, new[] { stream.ToArray()[0], stream.ToArray()[1] });
            stream.Position = 0;
            Assert.Equal(message, new NamedPipeClient.StreamString(stream).ReadString());
            // Reading again once the message is used up gives an empty string, the value
            // ZBleHost's reader takes as the end.
            Assert.Equal(string.Empty, new NamedPipeClient.StreamString(stream).ReadString());
        }

        [Fact]
        public void WriteDataWithNoCharacteristicIdThrows()
        {
            // Parsed in process with a fresh BleService, with no tool and no pipes.
            var helper = new RecievedCmdHelper(new BleService());
            string command = new CommandBuilder().AddactionType("writedata").AddDeviceId("s1").AddData(new byte[] { 1 }).Get();
            Assert.Throws<NullReferenceException>(() => helper.RecievedMsgParse(command));
        }

        [Fact]
        public void CommandBuilderLeavesUnsetFieldsOut()
        {
            // Unset fields are left out of the JSON rather than written as nulls.
            Assert.Equal("{\"actionType\":\"connected\",\"deviceId\":\"s1\"}",
                new CommandBuilder().AddactionType("connected").AddDeviceId("s1").Get());
        }

        /// <summary>
        /// Null-safe, so a missing message, such as a timed-out Next, compares as three nulls. Only
        /// the first entry of args is kept.
        /// </summary>
        static (string, string, string) Tuple(CommandObject command) =>
            (command?.actionType, command?.deviceId, command?.args?[0]);
    }
}
