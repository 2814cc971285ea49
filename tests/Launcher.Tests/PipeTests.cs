/*
 * Tests two client/server pairs inside one process. The setup communicator carries progress tuples
 * and exceptions from the setup side to the launcher, and the inter-process pair hands a second
 * launcher's arguments to a running one and returns the handler's result.
 */
using Launcher.Exceptions;
using Launcher.Setup;
using Launcher.Utils;

namespace Launcher.Tests;

public class PipeTests
{
    [Fact]
    public async Task ElevatedInstallProgressAndFailureReachTheLauncher()
    {
        using var server = new SetupCommunicatorServer();
        // The client is constructed on a pool thread while the server awaits ConnectAsync, so both
        // sides are connecting at the same time.
        var connecting = Task.Run(() => new SetupCommunicatorClient());
        await server.ConnectAsync();
        var client = await connecting;

        client.SetProgress(SetupStatus.FileCopying, 0.75, "3 / 4");
        Assert.Equal(Tuple.Create(SetupStatus.FileCopying, 0.75, "3 / 4"), await server.ReadAsync());

        // ReadAsync yields either a progress tuple or the exception the client sent; each
        // exception type must come through unchanged.
        client.ThrowException(new SetupFailedException());
        Assert.IsType<SetupFailedException>(await server.ReadAsync());

        client.ThrowException(new DiskSpaceNotEnoughException("C:\\Games"));
        Assert.IsType<DiskSpaceNotEnoughException>(await server.ReadAsync());

        client.Dispose();
        // Once the client is disposed, ReadAsync returns null instead of throwing.
        Assert.Null(await server.ReadAsync());
    }

    [Fact]
    public async Task SecondLauncherHandsItsUninstallRequestToTheRunningOne()
    {
        using var server = new InterProcessCommunicationServer();
        Arguments? received = null;
        server.Received += arguments =>
        {
            received = arguments;
            // The handler's return value, -2 here, is what SendArgumentsAsync hands back to the
            // sender.
            return Task.FromResult(-2);
        };

        using var client = new InterProcessCommunicationClient();
        Assert.Equal(-2, await client.SendArgumentsAsync(new[] { "--uninstall", "--silent" }));

        Assert.True(received!.Uninstall);
        Assert.True(received.Silent);
    }

    [Fact]
    public async Task NoRunningLauncherTimesOut()
    {
        using var client = new InterProcessCommunicationClient();
        // With no server created, the call ends in TimeoutException instead of waiting forever.
        await Assert.ThrowsAsync<TimeoutException>(() => client.SendArgumentsAsync(new[] { "--uninstall" }));
    }
}
