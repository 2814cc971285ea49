using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace Launcher.Utils
{
	/// <summary>
	/// Hands this launcher's arguments to the running launcher's InterProcessCommunicationServer.
	/// </summary>
	public sealed class InterProcessCommunicationClient : IDisposable
	{
		private readonly NamedPipeClientStream _pipe = new NamedPipeClientStream(".", InstanceUtils.InterProcessCommunicationName, PipeDirection.InOut, PipeOptions.Asynchronous);

		public void Dispose()
		{
			_pipe.Dispose();
		}

		/// <summary>
		/// Returns the running launcher's answer. No connection within
		/// InterProcessCommunicationClientWriteTimeout ms, or a connection that ends without an
		/// answer, throws TimeoutException.
		/// </summary>
		public async Task<int> SendArgumentsAsync(string[] args)
		{
			await _pipe.ConnectAsync(BuildConstant.InterProcessCommunicationClientWriteTimeout);

			using (var writer = new BinaryWriter(_pipe, Encoding.UTF8, true))
			{
				writer.Write(args.Length);
				foreach (var arg in args)
					writer.Write(arg);
			}

			var answer = new byte[sizeof(int)];
			try
			{
				await _pipe.ReadExactlyAsync(answer);
			}
			catch (EndOfStreamException ex)
			{
				throw new TimeoutException("The running launcher did not answer.", ex);
			}

			return BinaryPrimitives.ReadInt32LittleEndian(answer);
		}
	}
}
