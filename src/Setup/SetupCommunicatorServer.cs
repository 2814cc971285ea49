/*
 * Listens on the setup pipe and turns each client message back into an object. ConnectAsync must
 * finish before ReadAsync, which decodes one message per call. A tag 0 message becomes a Tuple of
 * status, progress and detail, and a tag 1 message becomes a new exception instance. Any read or
 * decode failure yields null instead of throwing.
 */
using Launcher.Utils;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Launcher.Setup
{
    public sealed class SetupCommunicatorServer : IDisposable
    {
        private readonly NamedPipeServerStream _stream;
        private readonly BinaryReader _reader;

        public bool IsReady => _stream.IsConnected;

        public SetupCommunicatorServer()
        {
            _stream = new NamedPipeServerStream(InstanceUtils.SetupInstanceName);
            _reader = new BinaryReader(_stream, Encoding.UTF8, true);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public async Task<object?> ReadAsync()
        {
            // Runs the blocking reader calls on a separate task so the caller can await them.
            return await Task.Factory.StartNew<object?>(() =>
            {
                try
                {
                    int Type = _reader.ReadInt32();
                    if (Type == 0)
                    {
                        var Status = (SetupStatus)_reader.ReadInt32();
                        var Progress = _reader.ReadDouble();
                        var Detail = _reader.ReadString();
                        return new Tuple<SetupStatus, double, string>(Status, Progress, Detail);
                    }
                    else if (Type == 1)
                    {
                        string AssemblyName = _reader.ReadString();
                        string Name = _reader.ReadString();
                        // The message is read only to move past it. The instance below is built
                        // with its parameterless constructor, so the sent message is not carried
                        // over.
                        _reader.ReadString();

                        // Only a type found in an already loaded assembly and deriving from
                        // Exception is created. Anything else throws, and the catch below turns
                        // that into null.
                        if (!IsLoadedExceptionType(AssemblyName, Name))
                        {
                            throw new InvalidDataException();
                        }

                        return Activator.CreateInstance(AssemblyName, Name)?.Unwrap();
                    }
                    throw new InvalidDataException();
                }
                catch
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Matches the assembly by exact ordinal full name, then looks up the type without throwing
        /// when it is absent.
        /// </summary>
        private static bool IsLoadedExceptionType(string assemblyName, string typeName)
        {
            var Assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(assembly => string.Equals(assembly.FullName, assemblyName, StringComparison.Ordinal));
            var ExceptionType = Assembly?.GetType(typeName, false);
            return ExceptionType is not null && typeof(Exception).IsAssignableFrom(ExceptionType);
        }

        public async Task ConnectAsync()
        {
            await _stream.WaitForConnectionAsync();
        }
    }
}
