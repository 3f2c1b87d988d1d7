/*
 * Test helpers: the pool API replacement started once on a free port of 127.0.0.1, and BitWatch
 * started as a user starts it, with a temporary home folder, -APIURL pointed at the replacement,
 * the device's locale if one is given, and typed commands on its input, reading what it prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BitWatch.Tests
{
    public sealed class PoolServer : IDisposable
    {
        public readonly int Port;
        readonly Process process;

        public PoolServer ()
        {
            var listener = new TcpListener (IPAddress.Loopback, 0);
            listener.Start ();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop ();
            process = Start ("DeepBitServer.dll", null, null, Port.ToString ());
            process.StandardOutput.ReadLine ();
        }

        internal static Process Start (string dll, string home, string locale, params string[] args)
        {
            var info = new ProcessStartInfo ("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add (Path.Combine (AppContext.BaseDirectory, dll));
            foreach (var arg in args)
                info.ArgumentList.Add (arg);
            if (home != null)
                info.Environment ["HOME"] = home;
            if (locale != null)
                info.Environment ["LC_ALL"] = locale;
            return Process.Start (info);
        }

        public void Dispose () => process.Kill ();
    }

    sealed class AppRun : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder ();
        int mark;

        public AppRun (string home, string apiUrl, string locale)
        {
            process = PoolServer.Start ("BitWatch.dll", home, locale, "-APIURL", apiUrl);
            DataReceivedEventHandler read = (sender, e) => { lock (output) output.AppendLine (e.Data); };
            process.OutputDataReceived += read;
            process.ErrorDataReceived += read;
            process.BeginOutputReadLine ();
            process.BeginErrorReadLine ();
        }

        public AppRun Type (params string[] commands)
        {
            foreach (var command in commands)
                process.StandardInput.WriteLine (command);
            return this;
        }

        /// <summary>Waits until the app prints the text after what the last wait found.</summary>
        public AppRun WaitFor (string text)
        {
            for (var deadline = DateTime.Now.AddSeconds (30); DateTime.Now < deadline; Thread.Sleep (20)) {
                lock (output) {
                    var found = output.ToString ().IndexOf (text, mark, StringComparison.Ordinal);
                    if (found >= 0) {
                        mark = found + text.Length;
                        return this;
                    }
                }
            }
            lock (output)
                Assert.Fail ("BitWatch never printed '" + text + "' after:\n" + output.ToString (mark, output.Length - mark));
            return this;
        }

        /// <summary>Ends the input and returns what the app printed after the last wait.</summary>
        public string Quit ()
        {
            process.StandardInput.Close ();
            Assert.True (process.WaitForExit (30000), "BitWatch did not end at the end of its input");
            process.WaitForExit ();
            lock (output)
                return output.ToString (mark, output.Length - mark);
        }

        public void Dispose ()
        {
            if (!process.HasExited)
                process.Kill ();
        }
    }
}
