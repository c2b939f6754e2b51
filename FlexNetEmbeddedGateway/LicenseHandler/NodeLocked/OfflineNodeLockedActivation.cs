/*
 * Runs offline node-locked activation and return through files. GenerateCapabilityRequest builds a
 * capability request for the given activation ids and counts and writes it out as a .bin file.
 * ProcessResponse reads a response file and applies it to the outstanding request held by the
 * capability instance. A return request is refused while the usage handler reports the license in
 * use. File access goes through the injected file service, and library work runs on pool threads.
 */
using FlexNetEmbeddedGateway.Interfaces;
using FlexNetEmbeddedGateway.Model;
using FlxDotNetClient;
using FlxDotNetClient.Impl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.LicenseHandler.NodeLocked
{
    public class OfflineNodeLockedActivation : IOfflineLicenseActivation
    {
        /// <summary>
        /// Base name of the request file; .bin is appended when it is written into the chosen
        /// folder.
        /// </summary>
        private const string capabilityRequestFileName = "MimeraNodeLockedCapabilityRequest";
        private readonly ILicenseManager mLicenseManager;

        private readonly IFileService mFileService;

        private readonly INodeLockedLicenseUsageHandler mNodeLockedLicenseUsageHandler;

        public string HostName { get; set; } = string.Empty;

        public OfflineNodeLockedActivation(ILicenseManager manager, IFileService fileservice, INodeLockedLicenseUsageHandler nodeLockedLicenseUsageHandler)
        {
            mLicenseManager = manager;
            mFileService = fileservice;
            mNodeLockedLicenseUsageHandler = nodeLockedLicenseUsageHandler;
        }
        /// <summary>
        /// With isCallFromReturn the request is marked as a return, and the in-use check runs
        /// first, so nothing is written while a tracked process still holds the license. Each
        /// ActivationDetails adds one rights id with its count, and all of them share one options
        /// object that asks for feature information. An empty filePath throws before any request is
        /// built.
        /// </summary>
        public async Task GenerateCapabilityRequest(string filePath, List<ActivationDetails> activationDetails, bool isCallFromReturn = false)
        {
            try
            {
                if(isCallFromReturn && mNodeLockedLicenseUsageHandler.IsLicenseInUse())
                {
                    throw new System.InvalidOperationException("The license return cannot be performed because the license is in use.");
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    ICapabilityRequestOptions capabilityRequestOptions = mLicenseManager.GetLicensingInstance()
                    .GetCapabilityInstance().CreateCapabilityRequestOptions();
                    var rOptions = mLicenseManager.GetLicensingInstance()
                    .GetCapabilityInstance().CreateRightsIdOptions();
                    rOptions.IncludeFeatureInformation = true;

                    foreach (var item in activationDetails)
                    {
                        capabilityRequestOptions.AddRightsId(new RightsIdData(item.ActivationId, item.Count, rOptions));
                    }

                    capabilityRequestOptions.IsReturn = isCallFromReturn;

                    ICapabilityRequestData capReqDataFromTrivialActivation = mLicenseManager.GetLicensingInstance()
                    .GetCapabilityInstance().CreateCapabilityRequest(capabilityRequestOptions);

                    
                    await Task.Run(() =>
                    {
                        try
                        {
                            mFileService.CreateDirectoryToSaveFiles(filePath);
                            // The directory is created before the write, so a folder that does not
                            // exist yet can be used.
                            mFileService.WriteDataToFile(Path.Combine(filePath, $"{capabilityRequestFileName}.bin"), capReqDataFromTrivialActivation.ToArray());
                        }
                        catch
                        {
                            throw;
                        }
                    }).ContinueWith(t => {
                        // This continuation runs on the captured synchronization context and
                        // rethrows the AggregateException of a faulted write so that the awaiting
                        // caller sees it. FromCurrentSynchronizationContext needs a current
                        // context on the calling thread and throws InvalidOperationException
                        // without one.
                        if (t.IsFaulted)
                        {
                            throw t.Exception ?? (Exception)new System.InvalidOperationException();
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    throw new System.InvalidOperationException("File path cannot be empty");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the whole file through the file service and rejects an empty path or empty content
        /// with InvalidOperationException. The response is applied only when the capability
        /// instance has an outstanding request with features; otherwise that outstanding request is
        /// cleared. Exceptions raised in the pool task are rethrown as an AggregateException by the
        /// continuation and then translated by the handlers below.
        /// </summary>
        public async Task ProcessResponse(string filePath)
        {
            try
            {
                byte[]? binCapResponse = null;
                //Read bin file
                if (!string.IsNullOrEmpty(filePath))
                {
                    var data = await mFileService.ReadFileDataAsync(filePath);
                    binCapResponse = data;
                }
                else
                {
                    throw new System.InvalidOperationException("Response file path cannot be empty");
                }

                if (binCapResponse == null || binCapResponse.Length == 0)
                {
                    throw new System.InvalidOperationException("Response file cannot be empty. Either the license is already activated or the response file is corrupted.");
                }

                
                await Task.Run(() =>
                {

                    IOutstandingCapabilityRequestData outCapReqData = mLicenseManager.GetLicensingInstance().GetCapabilityInstance().OutstandingCapabilityRequestData;

                    if (outCapReqData != null && outCapReqData.Features != null)
                    {
                        foreach (var feature in outCapReqData.Features)
                        {
                            mLicenseManager.GetLicensingInstance().GetCapabilityInstance()
                            .ApplyCapabilityResponse(outCapReqData, binCapResponse);

                            // After the response is applied, zero read-only licenses means nothing
                            // was activated, which is reported as a failure.
                            if (mLicenseManager.GetLicensingInstance().GetLicensingInstance().Licenses().ReadOnlyCount == 0)
                            {
                                throw new System.InvalidOperationException("Failed to apply Capability response. License is not activated.");
                            }
                        }
                    }
                    else
                    {
                        mLicenseManager.GetLicensingInstance().GetCapabilityInstance()
                            .ClearOutstandingCapabilityRequest(outCapReqData);
                    }


                }).ContinueWith(t => {
                    if (t.IsFaulted)
                    {
                        throw t.Exception ?? (Exception)new System.InvalidOperationException();
                    }
                });


            }
            catch (AggregateException ex) when (ex.InnerException is ResponseStaleException)
            {
                // A ResponseStaleException inside the aggregate means the response was already
                // processed or has expired, so the message asks for the latest file.
                throw new System.InvalidOperationException("Capability response file used is already processed/expired. Process the latest Capability response.");
            }
            catch (AggregateException ex)
            {
                // Any other aggregate is flattened to an InvalidOperationException carrying the
                // inner exception's Message.
                throw new System.InvalidOperationException(ex.InnerException?.Message);
            }
            catch
            {
                throw;
            }
        }
    }
}
