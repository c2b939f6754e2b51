/*
 * Exercises the node-locked licence reader, handler, usage tracker and offline activation against
 * an empty trusted-storage folder that each test gets from its own TempLicenseManager and deletes
 * on Dispose. The usage tracker keeps a map of process id to process name, serialised with Util,
 * in slot 1 of the licensing instance's private source; the tests read that slot back directly to
 * see what was stored. Activation is built over the same usage tracker, so a return request is
 * refused while a live process is recorded.
 */
using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.LicenseHandler.NodeLocked;
using FlexNetEmbeddedGateway.Model;
using FlxDotNetClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace FlexNetEmbeddedGateway.Tests
{
    public class NodeLockedTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts on a fresh folder and
        /// licensing instance.
        /// </summary>
        private readonly TempLicenseManager mManager = new TempLicenseManager();
        private readonly NodeLockedLicenseUsageHandler mUsage;

        public NodeLockedTests()
        {
            // Shares the manager, so the tracker and Slots read and write the same storage.
            mUsage = new NodeLockedLicenseUsageHandler(mManager);
        }

        public void Dispose() => mManager.Dispose();

        private IPrivateLicenseSource Slots => mManager.GetLicensingInstance().GetPrivateLicenseSource();

        /// <summary>
        /// Null when slot 1 is absent; otherwise the stored map, for comparing with expected
        /// dictionaries.
        /// </summary>
        private Dictionary<long, string>? StoredUsage() => Slots.Exists(1) ? Util.ByteArrayToDictionary(Slots.Value(1)) : null;

        private static Process Me => Process.GetCurrentProcess();

        [Fact]
        public async Task ReadLicense_EmptyTrustedStorage_GivesNoRows()
        {
            var rows = await new NodeLockedLicenseReader(mManager).ReadLicense();

            Assert.Empty(rows);
        }

        [Fact]
        public async Task ReadLicense_ClockSetBackPastLatestTimeSeen_ReportsWindback()
        {
            // Folder is only a path until something creates it; the file records a latest time
            // seen three days ahead, so the current clock looks wound back.
            Directory.CreateDirectory(mManager.Folder);
            File.WriteAllText(Path.Combine(mManager.Folder, "latest-time.txt"), DateTime.UtcNow.AddDays(3).Ticks.ToString());

            // The failure arrives wrapped in an AggregateException, with the windback message on
            // its inner exception.
            var ex = await Assert.ThrowsAsync<AggregateException>(() => new NodeLockedLicenseReader(mManager).ReadLicense());

            Assert.Equal("Clock windback detected. Restore the clock to run the application.", ex.InnerException?.Message);
        }

        [Theory]
        [InlineData("", "1.0", "Feature Name or Version cannot be empty")]
        [InlineData("Feature", "", "Feature Name or Version cannot be empty")]
        [InlineData("Feature", "1.0", "No License left to be acquired.")]
        public void AcquireLicense_IsRefused(string name, string version, string message)
        {
            // An empty name or version is refused first; with valid values the empty storage has
            // nothing to acquire.
            var ex = Assert.Throws<InvalidOperationException>(() => new NodeLockedLicenseHandler(mManager).AcquireLicense(name, version));

            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void ReturnLicense_NoLicensesHeld_IsRefusedAndReturnAllPasses()
        {
            var handler = new NodeLockedLicenseHandler(mManager);

            Assert.Equal("No Licenses found.", Assert.Throws<InvalidOperationException>(() => handler.ReturnLicense("Feature", "1.0")).Message);
            Assert.Equal("No Licenses found.", Assert.Throws<InvalidOperationException>(() => handler.ReturnLicense("Feature")).Message);
            // Returning everything when nothing is held completes without throwing.
            handler.ReturnAllLicenses();
        }

        [Fact]
        public void Usage_AddThenRemoveThisProcess_TogglesLicenseInUse()
        {
            mUsage.AddUsageDataToPrivateSource(Me.Id, Me.ProcessName);
            Assert.True(mUsage.IsLicenseInUse());

            mUsage.RemoveUsageDataFromPrivateSource(Me.Id, Me.ProcessName);
            Assert.False(mUsage.IsLicenseInUse());
            // Removing the last entry deletes slot 1 rather than storing an empty map.
            Assert.False(Slots.Exists(1));
        }

        [Fact]
        public void Usage_AddSameIdAgain_UpdatesNameAndKeepsOthers()
        {
            mUsage.AddUsageDataToPrivateSource(10, "first");
            mUsage.AddUsageDataToPrivateSource(20, "other");
            // Adding an id already present replaces its name and leaves other ids untouched.
            mUsage.AddUsageDataToPrivateSource(10, "renamed");

            Assert.Equal(new Dictionary<long, string> { { 10, "renamed" }, { 20, "other" } }, StoredUsage());
        }

        [Fact]
        public void Usage_Remove_KeepsOtherEntriesThenDeletesEmptySlot()
        {
            mUsage.AddUsageDataToPrivateSource(10, "a");
            mUsage.AddUsageDataToPrivateSource(20, "b");

            // Removal goes by id alone; the name passed need not match the stored one.
            mUsage.RemoveUsageDataFromPrivateSource(10, "ignored");
            Assert.Equal(new Dictionary<long, string> { { 20, "b" } }, StoredUsage());

            mUsage.RemoveUsageDataFromPrivateSource(20, "b");
            Assert.False(Slots.Exists(1));
        }

        [Fact]
        public void Usage_RemoveAbsentIdFromEmptyStoredMap_ClearsSlot()
        {
            // Seeds slot 1 with a serialised empty map, so removing an id that is absent still
            // ends with the slot deleted.
            Slots.Add(1, Util.DictionaryToByteArray(new Dictionary<long, string>()));

            mUsage.RemoveUsageDataFromPrivateSource(99, "none");

            Assert.False(Slots.Exists(1));
        }

        [Fact]
        public void IsLicenseInUse_DropsStaleEntriesAndKeepsLiveOnes()
        {
            mUsage.AddUsageDataToPrivateSource(int.MaxValue, "gone");
            mUsage.AddUsageDataToPrivateSource(Me.Id, Me.ProcessName + "-other-name");
            // int.MaxValue and −1 match no running process, and this process's id stored under
            // another name counts as stale too, so both id and name are compared; with all three
            // stale, IsLicenseInUse reports false and removes the slot.
            mUsage.AddUsageDataToPrivateSource(-1, "also-gone");
            Assert.False(mUsage.IsLicenseInUse());
            Assert.False(Slots.Exists(1));

            mUsage.AddUsageDataToPrivateSource(int.MaxValue, "gone");
            mUsage.AddUsageDataToPrivateSource(Me.Id, Me.ProcessName);
            Assert.True(mUsage.IsLicenseInUse());
            // Stale entries are dropped from the stored map while the live one is kept.
            Assert.Equal(new Dictionary<long, string> { { Me.Id, Me.ProcessName } }, StoredUsage());
        }

        /// <summary>
        /// Each call makes a new activation over the same manager and usage tracker, with a new
        /// FileService.
        /// </summary>
        private OfflineNodeLockedActivation Activation() => new OfflineNodeLockedActivation(mManager, new FileService(), mUsage);

        private static List<ActivationDetails> Details() => new List<ActivationDetails> { new ActivationDetails { ActivationId = "ACT-1", Count = 2 } };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task GenerateCapabilityRequest_WritesRequestOfItsKind(bool isReturn)
        {
            // A nested folder that does not exist yet; the request file is then read from inside
            // it.
            string folder = Path.Combine(mManager.Folder, "requests", "new");

            await Activation().GenerateCapabilityRequest(folder, Details(), isReturn);

            // The request file holds JSON with an IsReturn flag and a RightsIds array whose first
            // RightsId is the activation id passed in.
            using var request = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(folder, "MimeraNodeLockedCapabilityRequest.bin")));
            Assert.Equal(isReturn, request.RootElement.GetProperty("IsReturn").GetBoolean());
            Assert.Equal("ACT-1", request.RootElement.GetProperty("RightsIds")[0].GetProperty("RightsId").GetString());
        }

        [Fact]
        public async Task GenerateCapabilityRequest_ReturnWhileInUse_IsRefused()
        {
            mUsage.AddUsageDataToPrivateSource(Me.Id, Me.ProcessName);
            string folder = Path.Combine(mManager.Folder, "requests");

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Activation().GenerateCapabilityRequest(folder, Details(), true));

            Assert.Equal("The license return cannot be performed because the license is in use.", ex.Message);
            // The in-use check runs before the target folder is created.
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task GenerateCapabilityRequest_EmptyPath_IsRefused()
        {
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Activation().GenerateCapabilityRequest("", Details()));

            Assert.Equal("File path cannot be empty", ex.Message);
        }

        [Theory]
        [InlineData(null, "Response file path cannot be empty")]
        [InlineData(new byte[0], "Response file cannot be empty. Either the license is already activated or the response file is corrupted.")]
        [InlineData(new byte[] { 1, 2, 3 }, "The capability response cannot be applied: its producer's signature cannot be checked by this licence stand-in, so no licence is granted.")]
        public async Task ProcessResponse_ForOutstandingRequest_IsRefused(byte[]? response, string message)
        {
            // Each case first leaves an outstanding request behind; the null case then passes an
            // empty path instead of a file.
            await Activation().GenerateCapabilityRequest(Path.Combine(mManager.Folder, "requests"), Details());
            string path = string.Empty;
            if (response != null)
            {
                path = Path.Combine(mManager.Folder, "response.bin");
                File.WriteAllBytes(path, response);
            }

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Activation().ProcessResponse(path));

            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public async Task ProcessResponse_OutstandingRequestWithoutFeatures_IsClearedInsteadOfApplied()
        {
            // With no activation details in the outstanding request, ProcessResponse clears it
            // instead of applying the one-byte response.
            await Activation().GenerateCapabilityRequest(Path.Combine(mManager.Folder, "requests"), new List<ActivationDetails>());
            string path = Path.Combine(mManager.Folder, "response.bin");
            File.WriteAllBytes(path, new byte[] { 1 });

            await Activation().ProcessResponse(path);

            Assert.Null(mManager.GetLicensingInstance().GetCapabilityInstance().OutstandingCapabilityRequestData);
        }

        [Fact]
        public void IsResponseFileForNodeLocked_ResponseCannotBeRead_Throws()
        {
            // This test writes no response.bin, so reading it fails with a LicensingException
            // rather than giving a yes or no.
            Assert.Throws<LicensingException>(() => new LicenseFileReader(mManager).IsResponseFileForNodeLocked("response.bin"));
        }
    }
}
