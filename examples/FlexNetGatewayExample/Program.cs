/*
 * Creates one LicenseManager and shares it among a licence reader, a licence handler, a usage
 * handler and an offline activation, then runs one step after another. It counts activated
 * licences, tries to acquire a feature, records and then removes this process's usage with an
 * in-use check after each, writes a capability request to the first argument, and applies the
 * response file named by the second. Each refusal is printed, and the remaining steps still run.
 * With fewer than two arguments it exits with 1; otherwise it exits with 0.
 */
using FlexNetEmbeddedGateway;
using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.LicenseHandler.NodeLocked;
using FlexNetEmbeddedGateway.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

// Runs the gateway's node-locked jobs over the licensing SDK stand-in, which refuses every licence.
// Usage: FlexNetGatewayExample <request folder> <response file>
internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: FlexNetGatewayExample <request folder> <response file>");
            return 1;
        }
        var manager = new LicenseManager();
        var usageHandler = new NodeLockedLicenseUsageHandler(manager);
        // The activation gets the same usage handler instance that the usage steps below work on.
        var activation = new OfflineNodeLockedActivation(manager, new FileService(), usageHandler);

        var licenses = await new NodeLockedLicenseReader(manager).ReadLicense();
        Console.WriteLine($"Activated licences: {licenses.Count}");

        // Run catches only InvalidOperationException, so an exception of any other type thrown by
        // the acquire call ends Main.
        Run("Acquire ExampleFeature 1.0", () => new NodeLockedLicenseHandler(manager).AcquireLicense("ExampleFeature", "1.0"));

        using Process process = Process.GetCurrentProcess();
        // The same process id and name are used to add and then remove the record, so the two
        // printed checks show the in-use state before and after removal.
        usageHandler.AddUsageDataToPrivateSource(process.Id, process.ProcessName);
        Console.WriteLine($"Licence in use after recording this process: {usageHandler.IsLicenseInUse()}");
        usageHandler.RemoveUsageDataFromPrivateSource(process.Id, process.ProcessName);
        Console.WriteLine($"Licence in use after removing it: {usageHandler.IsLicenseInUse()}");

        // The offline activation continues on the caller's synchronization context, as in a UI host.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        try
        {
            // Asks for one activation id with a count of 1. Any exception is caught, so a refused
            // request does not stop the response step.
            await activation.GenerateCapabilityRequest(args[0], new List<ActivationDetails> { new ActivationDetails { ActivationId = "EXAMPLE-ACTIVATION-ID", Count = 1 } });
            Console.WriteLine($"Capability request written to {args[0]}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Capability request refused: {ex.Message}");
        }

        try
        {
            await activation.ProcessResponse(args[1]);
            Console.WriteLine("Capability response applied.");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Process response refused: {ex.Message}");
        }

        Console.WriteLine($"Host id: '{Util.GetHostId()}'");
        // Returns 0 even when steps were refused.
        return 0;
    }

    /// <summary>
    /// Prints "done" only when the job returns without throwing.
    /// </summary>
    private static void Run(string name, Action job)
    {
        try
        {
            job();
            Console.WriteLine($"{name}: done");
        }
        catch (InvalidOperationException ex)
        {
            Console.WriteLine($"{name} refused: {ex.Message}");
        }
    }
}
