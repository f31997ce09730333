/*
 * Checks remote JSON documents for a newer program release and a newer device configuration file.
 * It compares them with the running assembly's file version and with the configVersion of the
 * locally stored configuration. Both checks download through DownloadJson, which turns network and
 * parse failures into result codes rather than exceptions. HasAnyUpdate runs the program check
 * first and consults the device configuration only when no program update was found. The class
 * holds only the injected name providers, so its methods can be called repeatedly and in any
 * order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace driver_config_common.src.Updating
{
    public class UpdateInquirer : IUpdateInquirer
    {
        private readonly IFileNames fileNames;
        private readonly IAppNames appNames;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private enum DownloadJsonResult
        {
            ERROR_DOWNLOAD,
            ERROR_PARSE,
            SUCCESS
        };

        public enum DevicesJsonUpdateNeed
        {
            ALREADY_LATEST,
            ERROR_DOWNLOAD,
            ERROR_COMPATIBILITY,
            UPDATE_AVAILABLE,
        };

        public UpdateInquirer(IFileNames fileNames, IAppNames appNames)
        {
            this.fileNames = fileNames;
            this.appNames = appNames;
        }

        /// <summary>
        /// The first element says whether the checks succeeded and the second whether any update
        /// exists: (false, false) means a check failed, and (true, false) means everything is
        /// current.
        /// </summary>
        public (bool , bool) HasAnyUpdate()
        {
            (bool hasReadProgramVersion, string updateAvailableVersion, _) = CheckForProgramUpdates();
            if (!hasReadProgramVersion)
            {
                // return false if program version check fails
                return (false, false);
            } else if (updateAvailableVersion != null)
            {
                return (true, true);
            }

            // Reached only when the program version was read and no newer release exists.
            var (devicesJsonUpdateNeed, _, _) = CheckForDevicesJsonUpdateNeed();
            if (devicesJsonUpdateNeed == DevicesJsonUpdateNeed.ERROR_DOWNLOAD || devicesJsonUpdateNeed == DevicesJsonUpdateNeed.ERROR_COMPATIBILITY)
            {
                return (false, false);
            } else if (devicesJsonUpdateNeed == DevicesJsonUpdateNeed.UPDATE_AVAILABLE)
            {
                return (true, true);
            } else
            {
                return (true, false);
            }

        }


        public (bool, string, string) CheckForProgramUpdates()
        {
            if (DownloadJson(fileNames.cloud_programversioninfo, out JObject currentProgramInfo) == DownloadJsonResult.SUCCESS)
            {
                JObject obj = ParseCurrentProgramInfo(currentProgramInfo);

                string programURLVersion = obj.GetValue("currentVersion").Value<string>();
                // The local version is the file version of the application resource assembly, so
                // it must be a string Version.Parse accepts.
                string currentProgramVersion = FileVersionInfo.GetVersionInfo(Application.ResourceAssembly.Location).FileVersion;
                string downloadUrl = obj.GetValue("url").Value<string>();

                if (Version.Parse(programURLVersion) > Version.Parse(currentProgramVersion))
                {
                    return (true, programURLVersion, downloadUrl);
                }
                else
                {
                    return (true, null, null);
                }
            }
            else
            {
                logger.Debug("Couldn't download JSON file for program versioninfo.");
                return (false, null, null);
            }
        }

        /// <summary>
        /// The downloaded object and the local version are returned only with UPDATE_AVAILABLE;
        /// every other result carries null and default(Version), which is null.
        /// </summary>
        public (DevicesJsonUpdateNeed, JObject, Version) CheckForDevicesJsonUpdateNeed()
        {
            if (DownloadJson(fileNames.cloud_deviceconfig_path, out JObject obj) == DownloadJsonResult.SUCCESS)
            {
                int remoteJsonAPIVersion = obj.GetValue("configAPIVersion").Value<int>();

                // Only config API version 1 is understood; any other value is reported as
                // incompatible without reading configVersion.
                if (remoteJsonAPIVersion == 1)
                {
                    Version remoteDeviceConfigVersion = new Version(obj.GetValue("configVersion").Value<string>());
                    // A missing local file gives null, which the check below treats as needing an
                    // update. Example: remote 1.5 against local 1.4 gives UPDATE_AVAILABLE, while
                    // remote 1.4 against local 1.4 gives ALREADY_LATEST.
                    Version localDeviceConfigVersion = GetLocalAppConfigVersion();

                    logger.Debug("Comparing remote config v{} and local config v{}", remoteDeviceConfigVersion, localDeviceConfigVersion);
                    // jos paikallinen config versio on jo uusin tai sama
                    if (localDeviceConfigVersion != null && remoteDeviceConfigVersion <= localDeviceConfigVersion)
                    {
                        logger.Debug("No need to update");

                        return (DevicesJsonUpdateNeed.ALREADY_LATEST, null, default(Version));
                    }
                    else
                    {
                        logger.Debug("Need to update the configuration file");
                        return (DevicesJsonUpdateNeed.UPDATE_AVAILABLE, obj, localDeviceConfigVersion);
                    }
                }
                else
                {
                    logger.Error("Incompatible remote config loaded");
                    return (DevicesJsonUpdateNeed.ERROR_COMPATIBILITY, null, default(Version));
                }
            }
            else
            {
                logger.Info("Couldn't download remote config file");
                return (DevicesJsonUpdateNeed.ERROR_DOWNLOAD, null, default(Version));
            }
        }

        /// <summary>
        /// Returns null when the local device config file does not exist or its content does not
        /// deserialize to a JSON object.
        /// </summary>
        private Version GetLocalAppConfigVersion()
        {
            Version configVersion = null;
            if (File.Exists(fileNames.ReadableDeviceConfigPath))
            {
                string localReadContent = File.ReadAllText(fileNames.ReadableDeviceConfigPath);
                if (JsonConvert.DeserializeObject(localReadContent) is JObject objLocal)
                {
                    configVersion = new Version(objLocal.GetValue("configVersion").Value<string>());
                }
            }

            return configVersion;
        }

        /// <summary>
        /// Selects the per-application section of the version info, preferring the HPP key over
        /// HDC; a missing key or a non-object value throws.
        /// </summary>
        private JObject ParseCurrentProgramInfo(JObject versionInfo)
        {
            JToken token = null;
            if (versionInfo.ContainsKey("HPP"))
            {
                token = versionInfo.GetValue("HPP");
            }
            else if (versionInfo.ContainsKey("HDC"))
            {
                token = versionInfo.GetValue("HDC");
            }
            if (token != null)
            {
                if (token is JObject obj)
                {
                    return obj;
                }
            }
            throw new Exception("Incompatible json");
        }

        /// <summary>
        /// Returns the body of the URL as text, or null on any failure. A request with a short
        /// timeout is made first, and the content is then fetched by a separate WebClient call.
        /// </summary>
        private static string DownloadString(string url)
        {
            //Creating the HttpWebRequest
            WebRequest request = WebRequest.Create(url);
            //Getting the Web Response.
            try
            {
                // The timeout is in milliseconds, so an unreachable host fails the first request
                // after about two seconds.
                request.Timeout = 2000;

                using (Stream stream = request.GetResponse().GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        // Response ok
                    }
                }

                using (var webclient = new WebClient())
                {
                    return webclient.DownloadString(url);
                }
            } catch (WebException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives SUCCESS only when the text deserializes to a JSON object. A JSON array, a scalar
        /// or a parse exception gives ERROR_PARSE, a failed download gives ERROR_DOWNLOAD, and
        /// content is null on both errors.
        /// </summary>
        private static DownloadJsonResult DownloadJson(string url, out JObject content)
        {
            string jsonString = DownloadString(url);
            if (jsonString == null)
            {
                content = null;
                return DownloadJsonResult.ERROR_DOWNLOAD;
            }
            else
            {
                // test that the json is valid
                try
                {
                    JObject obj = JsonConvert.DeserializeObject(jsonString) as JObject;
                    if (obj != null)
                    {
                        content = obj;
                        return DownloadJsonResult.SUCCESS;
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }

                content = null;
                return DownloadJsonResult.ERROR_PARSE;
            }
        }
    }
}
