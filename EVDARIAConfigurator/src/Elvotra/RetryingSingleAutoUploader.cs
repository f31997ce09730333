using driver_config_common.src.DriverInterfaces.NFC;
using System;

namespace Elvotra
{
	/// <summary>
	/// Decorator that repeats the inner upload until it reaches a finished state or runs out of
	/// attempts.
	/// </summary>
	public class RetryingSingleAutoUploader : ISingleAutoUploader
	{
		private static readonly uint tries = 3;	// How many times to retry before giving up

		private ISingleAutoUploader uploader;

		public RetryingSingleAutoUploader(ISingleAutoUploader aup)
		{
			uploader = aup;
		}

		/// <summary>
		/// Upload and verify tag contents, retrying until success or the retry limit is reached
		/// </summary>
		/// <param name="tag">Tag to upload</param>
		/// <returns>Operation status</returns>
		public UploadVerifyResult NFCAutomaticUpload(IElvotraTag tag, Action<long> uploadStarted, Action verifyStarted)
		{
			// Overwritten on the first attempt; the value only matters if tries were 0.
			UploadVerifyResult result = UploadVerifyResult.FailureUpload;

			for (int i = 0; i < tries; ++i)
			{
				// The callbacks fire again on every attempt.
				result = uploader.NFCAutomaticUpload(tag, uploadStarted, verifyStarted);

				// These three outcomes mean the tag holds the configuration, so retrying stops.
				// Any failure is retried up to 3 attempts in total, and the last result is
				// returned.
				if (result == UploadVerifyResult.Success || result == UploadVerifyResult.PreviouslyProgrammed ||
					result == UploadVerifyResult.AlreadyIdenticalConfiguration)
				{
					break;
				}
			}

			return result;
		}

	}
}
