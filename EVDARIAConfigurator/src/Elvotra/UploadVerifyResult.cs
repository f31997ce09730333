/*
 * Outcomes of one upload-and-verify attempt: one success, two non-failure states and five distinct
 * failure kinds.
 */
namespace Elvotra
{
    public enum UploadVerifyResult
    {
        Success, 
        PreviouslyProgrammed, 
        AlreadyIdenticalConfiguration, 
        FailureDownload, 
        FailureVerifyDownload,
        FailureUpload, 
        FailureVerify, 
        FailureFinish
    }
}
