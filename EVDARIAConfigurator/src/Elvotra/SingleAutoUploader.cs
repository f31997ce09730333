/*
 * Programs one NFC tag with mainConfig and checks the result. First it reads the tag's identity
 * and buffer and loads the matching product description. It then decides whether to skip the tag,
 * either by comparing the tag's current settings or by looking up its serial. If not skipped, it
 * uploads into the in-memory buffer, writes the needed blocks to the tag, re-reads the tag and
 * verifies only the modes that were uploaded. Each stage that can fail maps to its own
 * UploadVerifyResult, and TagException is caught at the read and write stages. Callers are told of
 * progress through uploadStarted, verifyStarted and the incompatible-connector callback, which
 * receives the serial.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.NFC;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Dictionary_of_modes = System.Collections.Generic.Dictionary<driver_config_common.src.Driver.DriverMode, System.Collections.Generic.Dictionary<driver_config_common.src.Driver.GroupInstance, driver_config_common.src.Driver.Config.IInstanceConfig>>;

namespace Elvotra
{
	public class SingleAutoUploader : ISingleAutoUploader
	{
		/// <summary>
		/// Supplied by the caller and only searched here, never added to.
		/// </summary>
		private readonly List<long> all_programmed_serials;
		private readonly CheckDriverProgrammingStatusBy checkDriverVia;
		private readonly Action<long> IncompatibleConnectorModeFound;
		private readonly Dictionary_of_modes mainConfig;
		private readonly DriverModeFinder driverModeFinder = new DriverModeFinder();
		private readonly IProductDescriptionLoader productDescriptionLoader;
		private readonly IUniversalParameterUploader uvpUploader;
		/// <summary>
		/// Builds a verifier from a product's mode descriptions; it is called again for every
		/// verification.
		/// </summary>
		private readonly Func<Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>>, IConfigurationVerifier> get_cv;
		private readonly IUniversalParameterDownloader paramDownloader;
		private readonly IBufferWriteOptimizer optimizer;
		private readonly AvailableModeCalculator availableModeCalculator;

		public SingleAutoUploader(Dictionary_of_modes mainConfig, IProductDescriptionLoader pdl, IUniversalParameterDownloader uParamDownloader,
			IUniversalParameterUploader exec, Func<Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>>, IConfigurationVerifier> get_cv, IBufferWriteOptimizer opt, AvailableModeCalculator availableModeCalculator,
			CheckDriverProgrammingStatusBy checkDriverVia, List<long> all_serials, Action<long> incompatibleConnectorModeFound)
		{
			this.mainConfig = mainConfig;
			this.productDescriptionLoader = pdl;
			this.paramDownloader = uParamDownloader;
			this.optimizer = opt;
			this.availableModeCalculator = availableModeCalculator;
			this.checkDriverVia = checkDriverVia;
			this.all_programmed_serials = all_serials;
			this.uvpUploader = exec;
			this.get_cv = get_cv;
			this.IncompatibleConnectorModeFound = incompatibleConnectorModeFound;
		}

		public UploadVerifyResult NFCAutomaticUpload(IElvotraTag tag, Action<long> uploadStarted, Action verifyStarted)
		{
			// Declared outside the try so the values read there stay usable for the rest of the
			// method.
			long serial; ProductDescription productDescription;
			INFCBuffer toDevice; ParameterMap parameterMap;
			try
			{
				// The GTIN, software version and map versions read from the tag choose the product
				// description and parameter map.
				var gtin = tag.GetGtin(true);
				(productDescription, parameterMap) = productDescriptionLoader.ReadDeviceDescriptionWhenReadingDevice(gtin, tag.GetSwVersion(true), tag.GetMapVersions(true));
				toDevice = tag.GetFullBuffer();
				// A null buffer counts as a download failure even though no exception was thrown.
				if (toDevice == null) return UploadVerifyResult.FailureDownload;
				serial = tag.GetSerial(true);
			}
			catch (TagException e)
			{
				logger.Info(e, "Error downloading driver information");
				return UploadVerifyResult.FailureDownload;
			}

			// With configuration comparison selected, the serial list is not consulted at all.
			if (checkDriverVia == CheckDriverProgrammingStatusBy.ComparingDriverConfig)
			{
				// Reads the tag's current settings from toDevice before the uploader changes that
				// buffer.
				var preConfigDriverConfiguration = ReadParameters(productDescription, new HardwareInterfaces(null, toDevice), parameterMap, () => IncompatibleConnectorModeFound?.Invoke(serial));

				//check driver against current configuration
				var modes_available = availableModeCalculator.GetTransactableModes(productDescription, ParameterAccessibility.AllParametersAccessible);
				var pre_config_driver_mode = driverModeFinder.GetDriverMode(productDescription.MultiModeBootstrapInfo, preConfigDriverConfiguration);
				// Only the Default mode and the mode the driver is in now are compared. Settings for
				// other modes don't stop the skip.
				var all_defined_modes = modes_available.Where(m => m == DriverMode.Default || m == pre_config_driver_mode);

				// Returning here happens before uploadStarted, so nothing is written to the tag.
				if (DoVerifyOf(mainConfig, all_defined_modes, preConfigDriverConfiguration, productDescription))
				{
					//No not needed to reprogram this driver
					return UploadVerifyResult.AlreadyIdenticalConfiguration;
				}
			}
			else if (all_programmed_serials.Contains(serial))
			{
				//No not needed to reprogram this driver
				return UploadVerifyResult.PreviouslyProgrammed;
			}

			uploadStarted?.Invoke(serial);
			// modes_uploaded is kept so that verification later checks only those modes.
			var (uploaded, modes_uploaded) = uvpUploader.UploadTo(productDescription, mainConfig, new HardwareInterfaces(null, toDevice), ParameterAccessibility.AllParametersAccessible, parameterMap);
			if (!uploaded)
			{
				return UploadVerifyResult.FailureUpload;
			}

			var bp = new BlockProtector();
			// For ST tags (any map but Infineon NLM), the second flag says whether the tag reports
			// no UniParameterMapId. For Infineon NLM maps the arguments are false/null.
			var readOnly = bp.GetReadOnly(productDescription.ParamMemMapInformation?.MemMapVendor != MemoryMapVendor.InfineonNLM, productDescription.ParamMemMapInformation?.MemMapVendor != MemoryMapVendor.InfineonNLM ? (bool?)(tag.GetMapVersions(true)?.UniParameterMapId == null) : null);

			// Works out what to write by comparing the original buffer with the changes made by
			// the upload, taking the read-only result into account.
			var toWrite = optimizer.CalculateBlocksToWrite(
				toDevice.GetFullOriginalBuffer(),
				toDevice.GetBufferModifications(),
				readOnly);

			try
			{
				// A false return and a TagException both end as FailureUpload.
				if (!tag.WriteFullBuffer(toWrite))
				{
					return UploadVerifyResult.FailureUpload;
				}
			}
			catch (TagException e)
			{
				logger.Info(e, "Error writing buffer to tag");
				return UploadVerifyResult.FailureUpload;
			}

			// Fires only after the write has succeeded.
			verifyStarted?.Invoke();

			INFCBuffer fromDevice;
			try
			{
				// Reads the tag again rather than reusing toDevice, so verification checks what
				// the tag actually holds.
				fromDevice = tag.GetFullBuffer();
			}
			catch (TagException e)
			{
				logger.Info(e, "Error reading buffer during verification");
				return UploadVerifyResult.FailureVerifyDownload;
			}

			if (fromDevice == null)
			{
				return UploadVerifyResult.FailureVerifyDownload;
			}

			var configRead = ReadParameters(productDescription, new HardwareInterfaces(null, fromDevice), parameterMap, () => IncompatibleConnectorModeFound?.Invoke(serial));

			// Any mismatch in the uploaded modes gives FailureVerify.
			if (!DoVerifyOf(mainConfig, modes_uploaded, configRead, productDescription))
			{
				return UploadVerifyResult.FailureVerify;
			}

			return UploadVerifyResult.Success;
		}

		private bool DoVerifyOf(Dictionary_of_modes reference, IEnumerable<DriverMode> modes_to_verify, Dictionary_of_modes driver_config, ProductDescription productDescription)
		{
			// A fresh verifier is built for each call from this product's mode descriptions.
			var verifier = get_cv(productDescription.ModeDescriptions);
			var driver_mode = driverModeFinder.GetDriverMode(productDescription.MultiModeBootstrapInfo, driver_config);
			// The mode is taken from driver_config itself, and only the boolean first item of the
			// tuple is returned; ReadValueIsAlwaysCorrect is null when TransferSettings or
			// Verification is missing.
			return verifier.DoVerifyOf(reference, modes_to_verify, driver_config, driver_mode, productDescription.TransferSettings?.Verification?.ReadValueIsAlwaysCorrect).Item1;
		}
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Infineon NLM maps get the vendor flag. found_invalid_connector_mode reports an incompatible
		/// connector mode for this serial.
		/// </summary>
		private Dictionary_of_modes ReadParameters(ProductDescription productDescription, IHardwareInterfaces hw, ParameterMap map, Action found_invalid_connector_mode)
		{
			// Reads with all parameters accessible, as the upload does, so both comparisons cover
			// the same parameter set.
			return paramDownloader.ReadMainConfig(productDescription, hw, ParameterAccessibility.AllParametersAccessible, null, productDescription.ParamMemMapInformation?.MemMapVendor == MemoryMapVendor.InfineonNLM, true, map, found_invalid_connector_mode);
		}
	}
}
