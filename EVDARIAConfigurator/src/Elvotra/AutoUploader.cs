/*
 * Reads every NFC tag on the port and, if the batch passes its checks, programs each tag in turn
 * and reports the outcome. AutoUploadForPollingTimerCallbacks rejects the batch in a fixed order:
 * no tags, a serial already in the previous batch, a tag count other than the expected one, or any
 * tag failing the compatibility checker. Only after these checks does it fire
 * ReadyToUploadDriversFound and hand each tag to the single-tag uploader.
 * UploadVerifyResultConverter maps each result into a TagUploadResult. RF is switched off on every
 * exit path, and any exception becomes an OtherError response.
 */
using driver_config_common.Ports;
using driver_config_common.src.Driver;
using driver_config_common.src.DriverInterfaces.NFC;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Elvotra
{
	public class AutoUploader
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Overall batch outcome, which decides the other response fields; tagsCount is set only
		/// for WrongNumberOfTags, NotCompatible and SomeFailures.
		/// </summary>
		public enum AutoUploadResult
		{
			NoTags,
			Success,
			WrongNumberOfTags,
			NotCompatible,
			SameTags,
			SomeFailures,
			OtherError
		}

		public enum TagUploadStatus
		{
			Success,
			AlreadyIdenticalConfiguration,
			PreviouslyProgrammed,
			FailureUpload,
			FailureVerify,
			FailureOther
		}

		public class AutoUploadResponse
		{
			public AutoUploadResult result;
			public List<TagUploadResult> uploadResults;
			public string message;
			public uint tagsCount;
			/// <summary>
			/// Holds (GTIN, software version) pairs, not serials, one for each tag the checker
			/// rejected.
			/// </summary>
			public List<(long, DriverSoftwareVersion)> incompatibleProducts;
		}

		public class TagUploadResult
		{
			public TagUploadResult(long serial, DriverSoftwareVersion softwareVersion,
				TagUploadStatus? uploadStatus)
			{
				Serial = serial;
				SwVersion = softwareVersion;
				UploadStatus = uploadStatus;
			}

			public long Serial { get; }
			public DriverSoftwareVersion SwVersion { get; }
			public TagUploadStatus? UploadStatus { get; }

			/// <summary>
			/// Only the three failure statuses have their own text; any other status, including
			/// null from an unmapped result, yields "Unknown error".
			/// </summary>
			public string ErrorText
			{
				get
				{
					if (UploadStatus == TagUploadStatus.FailureVerify)
					{
						return "Verification failure";
					}

					if (UploadStatus == TagUploadStatus.FailureUpload)
					{
						return "Upload failure";
					}

					if (UploadStatus == TagUploadStatus.FailureOther)
					{
						return "Other error";
					}

					return "Unknown error";
				}
			}

			public override bool Equals(object obj)
			{
				return obj is TagUploadResult res ? res.Serial == Serial && res.SwVersion == SwVersion && res.UploadStatus == UploadStatus : false;
			}

			public override int GetHashCode()
			{
				return Serial.GetHashCode() + SwVersion.GetHashCode() + UploadStatus.GetHashCode();
			}

		}

		public class UploadVerifyResultConverter
		{
			/// <summary>
			/// Collapses the uploader's result into the smaller status set: both download and
			/// upload failures become FailureUpload, and both verify failures become FailureVerify;
			/// null input, or a value not listed, returns null.
			/// </summary>
			public TagUploadStatus? ConvertUVR(UploadVerifyResult? uvr)
			{
				if (uvr.HasValue)
				{
					switch (uvr)
					{
						case UploadVerifyResult.Success:
							return TagUploadStatus.Success;
						case UploadVerifyResult.PreviouslyProgrammed:
							return TagUploadStatus.PreviouslyProgrammed;
						case UploadVerifyResult.AlreadyIdenticalConfiguration:
							return TagUploadStatus.AlreadyIdenticalConfiguration;
						case UploadVerifyResult.FailureDownload:
						case UploadVerifyResult.FailureUpload:
							return TagUploadStatus.FailureUpload;
						case UploadVerifyResult.FailureVerify:
						case UploadVerifyResult.FailureVerifyDownload:
							return TagUploadStatus.FailureVerify;
						case UploadVerifyResult.FailureFinish:
							return TagUploadStatus.FailureOther;
					}
				}

				return null;
			}

		}


		public event Action ReadyToUploadDriversFound;
		public event Action<uint, long> UploadStarted;
		public event Action<uint> VerifyStarted;

		private readonly IPortNFC port;
		private readonly IDriverCompatibilityChecker compatibilityChecker;
		private readonly ISingleAutoUploader singleAutoUploader;
		private readonly UploadVerifyResultConverter uvrConverter;

		/// <summary>
		/// Exact number of tags a batch must contain; with 2 expected, a read of 3 tags returns
		/// WrongNumberOfTags with tagsCount 3 and nothing is uploaded.
		/// </summary>
		private readonly uint expected_tag_count;

		public AutoUploader(IDriverCompatibilityChecker compatChecker, IPortNFC p, ISingleAutoUploader singleUploader,
			UploadVerifyResultConverter uvr_conv, uint expect_tag_count)
		{
			compatibilityChecker = compatChecker;
			port = p;
			singleAutoUploader = singleUploader;
			uvrConverter = uvr_conv;
			expected_tag_count = expect_tag_count;
		}

		public AutoUploadResponse AutoUploadForPollingTimerCallbacks(List<long> previous_parallel_batch)
		{
			try
			{
				// Throwing here lands in the catch below, so a missing port yields OtherError
				// instead of a null dereference.
				if (port == null)
				{
					throw new Exception("Lost connection to NFC port");
				}

				// Each tag starts paired with a null result, which the upload loop later
				// overwrites in place by index.
				List<(IElvotraTag, UploadVerifyResult?)> tags = new List<(IElvotraTag, UploadVerifyResult?)>(port.GetElvotraTags().Select(e => (e, (UploadVerifyResult?)null)));

				if (tags.Count == 0)
				{
					return new AutoUploadResponse() {result = AutoUploadResult.NoTags};
				}

				foreach ((IElvotraTag, UploadVerifyResult?) tag in tags)
				{
					long serial = tag.Item1.GetSerial(false);
					// A null previous batch skips this check, because the null-conditional call
					// yields null, which is not true; a single repeated serial rejects the whole
					// batch.
					if (previous_parallel_batch?.Contains(serial) == true)
					{
						return new AutoUploadResponse() {result = AutoUploadResult.SameTags};
					}
				}

				// Checking expected tags
				if (tags.Count != expected_tag_count)
				{
					return new AutoUploadResponse()
					{
						result = AutoUploadResult.WrongNumberOfTags,
						tagsCount = (uint)tags.Count
					};
				}

				List<(long, DriverSoftwareVersion)> incompatibleProducts = new List<(long, DriverSoftwareVersion)>();

				foreach ((IElvotraTag, UploadVerifyResult?) tag in tags)
				{
					long gtin = tag.Item1.GetGtin(true);
					var swVersion = tag.Item1.GetSwVersion(true);
					if (!compatibilityChecker.IsCompatible(gtin, swVersion))
					{
						incompatibleProducts.Add((gtin, swVersion));
					}
				}

				// Here tagsCount counts only the incompatible tags, not the whole batch.
				if (incompatibleProducts.Count != 0)
				{
					return new AutoUploadResponse()
					{
						result = AutoUploadResult.NotCompatible,
						tagsCount = (uint)incompatibleProducts.Count,
						incompatibleProducts = incompatibleProducts
					};
				}

				ReadyToUploadDriversFound?.Invoke();

				// Tags are uploaded one after another; the callbacks run during the upload call, so
				// they report the index of the tag being uploaded.
				for (int i = 0; i < tags.Count; ++i)
				{
					UploadVerifyResult? result = singleAutoUploader.NFCAutomaticUpload(
						tags[i].Item1,
						(serial) => { UploadStarted?.Invoke((uint)i, serial); },
						() => { VerifyStarted?.Invoke((uint)i); });

					tags[i] = (tags[i].Item1, result);
				}

				// A tag whose result is null also counts as failed, because null differs from
				// every listed value; its status then converts to null. The query is deferred, so
				// it runs again for each Count and for the list.
				var failedProducts = tags.Where(e => e.Item2 != UploadVerifyResult.Success
					&& e.Item2 != UploadVerifyResult.PreviouslyProgrammed
					&& e.Item2 != UploadVerifyResult.AlreadyIdenticalConfiguration);

				if (failedProducts.Count() > 0)
				{
					return new AutoUploadResponse()
					{
						result = AutoUploadResult.SomeFailures,
						tagsCount = (uint)failedProducts.Count(),
						uploadResults = failedProducts.Select(e => new TagUploadResult(e.Item1.GetSerial(true),
									e.Item1.GetSwVersion(true), uvrConverter.ConvertUVR(e.Item2))).ToList()
					};
				}

				// On success the list covers every tag, including those reported as already
				// identical or previously programmed.
				return new AutoUploadResponse()
				{
					result = AutoUploadResult.Success,
					uploadResults = tags.Select(e => new TagUploadResult(e.Item1.GetSerial(true),
						e.Item1.GetSwVersion(true), uvrConverter.ConvertUVR(e.Item2))).ToList()
				};
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
			finally
			{
				// Runs after the return value is computed, so RF is off before the caller receives
				// any response.
				RfOff();
			}

			return new AutoUploadResponse() {result = AutoUploadResult.OtherError, message = "Unknown error occured"};
		}

		/// <summary>
		/// Exceptions are logged and swallowed here because this runs inside a finally block, where
		/// a thrown exception would replace the response being returned.
		/// </summary>
		private void RfOff()
		{
			// Turn off RF
			try
			{
				if (port?.IsOpen() ?? false)
				{
					port.SetRF(false);
				}
			}
			catch (Exception e)
			{
				logger.Error(e);
				logger.Info("Exception happened in RFOff, continuing..");
			}

		}
	}
}
