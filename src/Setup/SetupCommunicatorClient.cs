/*
 * Connects to the pipe named by InstanceUtils.SetupInstanceName and sends progress or exception
 * messages to the SetupCommunicatorServer side. Each message starts with an int type tag, 0 for
 * progress and 1 for an exception. It is built in memory first, so it reaches the pipe in one
 * write.
 */
using Launcher.Utils;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Launcher.Setup
{
    public sealed class SetupCommunicatorClient : IDisposable
    {
        private readonly NamedPipeClientStream _stream;

        public bool IsReady => _stream.IsConnected;

        /// <summary>
        /// Connect blocks until the server is listening, so construction does not return before the
        /// pipe is joined.
        /// </summary>
        public SetupCommunicatorClient()
        {
            _stream = new NamedPipeClientStream(".", InstanceUtils.SetupInstanceName);
            _stream.Connect();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public void SetProgress(SetupStatus status, double progress, string detail)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    // Writes tag 0, then the status as an int, the double progress and a
                    // length-prefixed UTF-8 string. This is the order ReadAsync reads them in.
                    bw.Write(0);
                    bw.Write((int)status);
                    bw.Write(progress);
                    bw.Write(detail);
                    bw.Flush();
                }

                _stream.Write(ms.ToArray());
            }
        }

        public void ThrowException(Exception ex)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    // Type 1, then the assembly full name, the full type name and the message.
                    bw.Write(1);
                    bw.Write(ex.GetType().Assembly.FullName!);
                    bw.Write(ex.GetType().FullName!);
                    bw.Write(ex.Message);
                    bw.Flush();
                }

                _stream.Write(ms.ToArray());
            }
        }
    }
}
