/*
 * Declares one automatic NFC upload call that takes a tag and two progress callbacks and returns
 * an UploadVerifyResult.
 */
using driver_config_common.src.Driver.Config;
using driver_config_common.src.DriverInterfaces.NFC;
using System;

namespace Elvotra
{
    public interface ISingleAutoUploader
    {
        UploadVerifyResult NFCAutomaticUpload(IElvotraTag tag, Action<long> uploadStarted, Action verifyStarted);
    }
}
