using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Launcher.Diagnostics;

namespace Launcher.Utils
{
	/// <summary>
	/// Takes a second launcher's arguments on the launcher's pipe and answers with the exit code of
	/// the Received handler, which runs on the SynchronizationContext of the thread that created
	/// the server.
	/// </summary>
	public sealed class InterProcessCommunicationServer : IDisposable
	{
		private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
		private readonly SynchronizationContext? _context = SynchronizationContext.Current;

		/// <summary>
		/// The answer is 0 while nothing is subscribed.
		/// </summary>
		public event Func<Arguments, Task<int>>? Received;

		public InterProcessCommunicationServer()
		{
			_ = Task.Run(() => ListenAsync(_cancellation.Token));
		}

		public void Dispose()
		{
			_cancellation.Cancel();
		}

		private async Task ListenAsync(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					await using var pipe = new NamedPipeServerStream(InstanceUtils.InterProcessCommunicationName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
					await pipe.WaitForConnectionAsync(cancellationToken);

					string[] args;
					using (var reader = new BinaryReader(pipe, Encoding.UTF8, true))
					{
						args = new string[reader.ReadInt32()];
						for (int index = 0; index < args.Length; index++)
							args[index] = reader.ReadString();
					}

					int exitCode = await InvokeReceivedAsync(new Arguments(args));

					using (var writer = new BinaryWriter(pipe, Encoding.UTF8, true))
						writer.Write(exitCode);

					// Waits for the sender to close, so the answer is read before the pipe goes.
					_ = await pipe.ReadAsync(new byte[1], cancellationToken);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					Q5Log.WriteFormat(LogType.Error, "Inter-process communication failed: {0}", ex);
				}
			}
		}

		private Task<int> InvokeReceivedAsync(Arguments arguments)
		{
			var handler = Received;
			if (handler == null)
				return Task.FromResult(0);

			if (_context == null)
				return handler(arguments);

			var completion = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
			_context.Post(async _ =>
			{
				try
				{
					completion.SetResult(await handler(arguments));
				}
				catch (Exception ex)
				{
					completion.SetException(ex);
				}
			}, null);
			return completion.Task;
		}
	}
}
