/*
 * Runs the sensor handler against a live zbletool process that is fed a fake sensor, and checks
 * what the handler does by counting the command lines zbletool prints on stderr. Link sets up the
 * device data, starts zbletool, then builds the handler and waits until the fake sensor is
 * connected, so every test starts from a connected link. The tests then cover battery polling,
 * power-off, raw data queueing, process shutdown, a missing executable and a killed process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// SensorHandler_new as the program builds it, over the real zbletool; the test starts zbletool
/// itself (ZBleAccesor then finds it running) to read what it writes on stderr.
/// </summary>
public class SensorLinkTests
{
    const string Testing = "a55c0002-d988-4167-b1aa-967ba734ede6";

    sealed class Link : IDisposable
    {
        /// <summary>
        /// Filled from thread pool callbacks while the tests read it, so both sides lock on it.
        /// </summary>
        private readonly StringBuilder stderr = new StringBuilder();
        public readonly Process ZBle;
        public readonly SensorHandler_new Handler;

        public Link()
        {
            // The device table is set before zbletool starts and before the handler scans.
            App.UseDevices(App.Sensor("Gardetia-01", false, App.ControlPoint, "0d4b", App.Raw, "0000002000000000a40000000000",
                App.Rotation, "0100f304353f0000000000000000f304353f"), "{\"id\":\"id-polar\",\"name\":\"Polar H10\",\"connectable\":true}");
            var psi = new ProcessStartInfo(Path.Combine(Application.dataPath, "ZBletool", "zbletool"))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            ZBle = Process.Start(psi);
            ZBle.ErrorDataReceived += (s, e) => { lock (stderr) stderr.AppendLine(e.Data); };
            // Redirected stdout is still drained so that zbletool cannot block on a full pipe.
            ZBle.OutputDataReceived += (s, e) => { };
            ZBle.BeginErrorReadLine();
            ZBle.BeginOutputReadLine();

            Handler = new SensorHandler_new();
            Handler.EnableAutoConnect();
            Handler.StartScanningDevice();
            // Waits up to the default 10 s and fails the constructor if the sensor never connects.
            Assert.True(Until(() => Handler.ConnectedList.Contains("Gardetia-01")));
        }

        public int Writes(string characteristic, string hex)
        {
            lock (stderr)
            {
                string all = stderr.ToString(), line = "write id-Gardetia-01 " + characteristic + " " + hex;
                // Counts occurrences from the length lost when they are removed: two 30-char
                // matches shorten the text by 60, and 60/30 gives 2.
                return (all.Length - all.Replace(line, "").Length) / line.Length;
            }
        }

        /// <summary>
        /// Polls every 20 ms and returns true as soon as the condition holds; after the timeout it
        /// returns false without checking again.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Handler.Dispose();
            // Zbletool is not killed here, so a handler that leaves it running makes HasExited
            // false in the dispose test.
            ZBle.WaitForExit(5000);
        }
    }

    [Fact]
    public void BatteryRequestsGoOutEachSecondAndTheReadingIsKept()
    {
        using (var link = new Link())
        {
            // Two writes show that the battery request repeats rather than being sent once.
            Assert.True(Link.Until(() => link.Writes(App.ControlPoint, "0d00") >= 2));
            Assert.Equal(75, link.Handler.GetDeviceBattery("Gardetia-01"));
        }
    }

    [Fact]
    public void PowerOffSendsThePowerOffCommand()
    {
        using (var link = new Link())
        {
            link.Handler.PowerOff("Gardetia-01");
            link.Handler.PowerOff_All();
            // One write comes from PowerOff and one from PowerOff_All, which has only this sensor
            // left, so exactly 2 are expected.
            Assert.True(Link.Until(() => link.Writes(Testing, "0af100") == 2));
            Assert.Empty(link.Handler.ConnectedList);
        }
    }

    [Fact]
    public void RawPacketsAreQueuedPerDevice()
    {
        using (var link = new Link())
        {
            Bluetooth.Raw6DOF raw = default(Bluetooth.Raw6DOF);
            Assert.True(Link.Until(() => link.Handler.RawDataQueue.TryDequeue("Gardetia-01", out raw)));
            Assert.Equal((1.0, 10.0), (raw.accelX, raw.gyroX));
        }
    }

    [Fact]
    public void DisposeEndsZBle_AndZBleUtilityLaunchesAndKillsIt()
    {
        var link = new Link();
        link.Dispose();
        Assert.True(link.ZBle.HasExited);
        Assert.False(ZBle_Utility.IsZBleRunning());

        Assert.NotNull(ZBle_Utility.LaunchZBle(true));
        Assert.True(ZBle_Utility.IsZBleRunning());
        ZBle_Utility.KillZBle();
        Assert.True(Link.Until(() => !ZBle_Utility.IsZBleRunning()));
    }

    [Fact]
    public void WithoutZBleTheErrorNamesItsPathAndCommandsFailAtOnce()
    {
        string folder = Path.Combine(Application.dataPath, "ZBletool"), error = null;
        // Keeps only the first logged message.
        Application.LogCallback log = (condition, stack, type) => error = error ?? condition;
        // Moving the folder makes the executable unreachable; the finally block always moves it
        // back.
        Directory.Move(folder, folder + "-away");
        Application.logMessageReceived += log;
        try
        {
            var watch = Stopwatch.StartNew();
            using (var handler = new SensorHandler_new())
            {
                handler.StartScanningDevice();
                Assert.False(handler.IsBluetoothScanning);
            }
            // Failing within 5 s shows the handler does not wait for a process that never started.
            Assert.True(watch.ElapsedMilliseconds < 5000);
            // The expected path uses a backslash and .exe, so this check assumes Windows.
            Assert.EndsWith("could not be started from " + Application.dataPath + "\\ZBletool\\zbletool.exe", error);
        }
        finally
        {
            Application.logMessageReceived -= log;
            Directory.Move(folder + "-away", folder);
        }
    }

    [Fact]
    public void AfterZBleHasGoneCommandsFailInsteadOfThrowing()
    {
        using (var link = new Link())
        {
            link.ZBle.Kill();
            link.ZBle.WaitForExit();
            // These calls must return normally after zbletool has exited.
            link.Handler.PowerOff("Gardetia-01");
            link.Handler.StartScanningDevice();
            Assert.False(link.Handler.IsBluetoothScanning);
        }
    }
}
