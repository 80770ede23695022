/*
 * Starts zbletool as a child process on a temporary device file and acts as the application's end
 * of its two named pipes, so tests can send commands and read the replies. The constructor creates
 * both pipe servers, waits until zbletool has connected to each, and starts a background thread
 * that queues every incoming message for Next. zbletool's standard error is collected so that
 * WaitForStderr can check actions that send no pipe message. The pipe names are fixed, so only one
 * host can exist at a time, and this assembly runs its tests one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using Nortefen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nortefen.Tests
{
    /// <summary>
    /// The application's end of the two pipes, with zbletool started on a device file.
    /// </summary>
    public sealed class ZBleHost : IDisposable
    {
        private readonly NamedPipeServerStream _in = new NamedPipeServerStream("zble_serverin", PipeDirection.In);
        private readonly NamedPipeServerStream _out = new NamedPipeServerStream("zble_serverout", PipeDirection.Out);
        private readonly BlockingCollection<string> _messages = new BlockingCollection<string>();
        private readonly StringBuilder _stderr = new StringBuilder();
        public readonly Process Process;

        public ZBleHost(string devicesJson)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, devicesJson);
            var psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "zbletool"))
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            psi.Environment["ZBLE_DEVICES"] = file;
            Process = Process.Start(psi);
            // The handlers run on other threads, so the builder is locked here and in
            // WaitForStderr.
            Process.ErrorDataReceived += (s, e) => { lock (_stderr) _stderr.AppendLine(e.Data); };
            // Standard output is read and thrown away, because redirected output that nobody reads
            // can fill its buffer and block the child.
            Process.OutputDataReceived += (s, e) => { };
            Process.BeginErrorReadLine();
            Process.BeginOutputReadLine();

            // Blocks until zbletool has opened both pipes, in this order; a tool that never
            // connects leaves the constructor waiting forever.
            _in.WaitForConnection();
            _out.WaitForConnection();
            var reader = new NamedPipeClient.StreamString(_in);
            new Thread(() =>
            {
                try
                {
                    string message;
                    // An empty string ends the loop. So does an IOException or
                    // ObjectDisposedException once Dispose closes the pipe.
                    while ((message = reader.ReadString()) != string.Empty)
                        _messages.Add(message);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
                // After CompleteAdding, Next returns null at once instead of waiting out its
                // timeout.
                _messages.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public void Send(CommandBuilder command)
        {
            new NamedPipeClient.StreamString(_out).WriteString(command.Get());
        }

        /// <summary>The next message from zbletool, or null when none comes in time.</summary>
        public CommandObject Next(int milliseconds = 3000)
        {
            return _messages.TryTake(out var message, milliseconds) ? JsonSerializer.Deserialize<CommandObject>(message) : null;
        }

        public bool WaitForStderr(string text, int milliseconds = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                lock (_stderr)
                    if (_stderr.ToString().Contains(text)) return true;
                // Polls every 20 ms until the text appears anywhere in all that zbletool has
                // written, or until the time runs out.
                Thread.Sleep(20);
            }
            return false;
        }

        public void Dispose()
        {
            // Closing the pipes first ends the reader thread before the process is killed.
            _out.Dispose();
            _in.Dispose();
            // As the application does (ZBle_Utility.KillZBle): zbletool is ended, not waited for.
            Process.Kill();
            Process.WaitForExit();
        }
    }
}
