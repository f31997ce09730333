/*
 * Carries out the updates that the inquirer detects. It asks the user through message boxes shown
 * via the dispatcher, then either downloads and launches a new installer or overwrites the local
 * device configuration file. CheckAndUpdateProgram kills the running process once it starts an
 * installer, so nothing after a started upgrade runs. AutoUpdateDevicesJson backs up the existing
 * configuration before writing the new one, and attaches the affected path to any file exception
 * it rethrows.
 */
using driver_config_common.src.MVVM;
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
    public class Updater : IUpdater
    {
        private readonly IFileNames fn;
        private readonly IDispatcher disp;
        private readonly IAppNames appNames_;
        private readonly IUpdateInquirer updateInquirer;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public enum UpdateDevicesJsonResult
        {
            ALREADY_LATEST,
            NOT_WANTED,
            ERROR_DOWNLOAD,
            ERROR_COMPATIBILITY,
            SUCCESS
        };


        public Updater(IFileNames f, IDispatcher d, IAppNames an, IUpdateInquirer updateInquirer)
        {
            fn = f;
            disp = d;
            appNames_ = an;
            this.updateInquirer = updateInquirer;
        }

        /// <summary>
        /// Returns false only when the version info could not be downloaded; true covers no update,
        /// a declined update and a launched upgrade. A signature rejection or a download
        /// WebException propagates to the caller.
        /// </summary>
        public bool CheckAndUpdateProgram()
        {
            (bool user_has_internet, string updateVersion, string downloadUrl) = updateInquirer.CheckForProgramUpdates();

            if (!user_has_internet)
            {
                return false;
            }

            if (updateVersion == null)
            {
                return true;
            }

            bool updateStatus = false;
            // The prompt runs through the dispatcher and reports its answer in the captured
            // updateStatus, which stays false unless the user picks Yes.
            disp.Dispatch(delegate
            {
                switch (MessageBox.Show("Version " + updateVersion + " of " + appNames_.AppName + " is available. Do you want to update? (Update is recommended)",
                                        appNames_.AppName,
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Asterisk))
                {
                    case MessageBoxResult.Yes:
                        updateStatus = true;
                        break;

                    case MessageBoxResult.No:
                        updateStatus = false;
                        break;
                }
            });

            if (!updateStatus)
            {
                return true;
            }

            using (var webClient = new WebClient())
            {
                // GetTempFileName creates an empty file with a unique name, which DownloadFile
                // then overwrites with the installer.
                string tempFilename = Path.GetTempFileName();
                try
                {
                    webClient.DownloadFile(downloadUrl, tempFilename);
                    Console.WriteLine("Downloaded file from \"{0}\"", downloadUrl);
                    Console.WriteLine("Downloaded to:\n\t" + tempFilename);
                    // A file that InstallerSignature.IsTrusted rejects is deleted before the
                    // exception is thrown, so it never reaches msiexec.
                    if (!InstallerSignature.IsTrusted(tempFilename))
                    {
                        File.Delete(tempFilename);
                        throw new InvalidDataException("The installer downloaded from \"" + downloadUrl + "\" has no valid signature");
                    }
                    PerformSilentUpgrade(tempFilename);

                    return true;
                }
                catch (WebException e)
                {
                    logger.Error(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true only if a short-timeout request and a full download of a fixed test page
        /// both succeed. Any failure returns false, and only exceptions other than WebException are
        /// logged.
        /// </summary>
        public bool TestInternetConnection()
        {
            //Creating the HttpWebRequest
            string url = "http://example.com";
            WebRequest request = WebRequest.Create(url);
            //Getting the Web Response.
            try
            {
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
                    webclient.DownloadString(url);
                }
                return true;
            }
            catch (WebException)
            {
                // No works! No internet!
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Starts msiexec with /i on the downloaded file, then kills the current process, so
        /// callers never continue past this call.
        /// </summary>
        private static void PerformSilentUpgrade(string filepath)
        {
            Console.WriteLine("Starting silent upgrade from " + filepath);
            Process.Start("msiexec.exe", "/i \"" + filepath + "\"");

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Maps each inquiry result to its own result value; only UPDATE_AVAILABLE prompts the user
        /// and touches files.
        /// </summary>
        public UpdateDevicesJsonResult AutoUpdateDevicesJson()
        {
            bool updateDeclined;
            var (devicesJsonUpdateNeed, newObj, localConfigVersion) = updateInquirer.CheckForDevicesJsonUpdateNeed();

            if (devicesJsonUpdateNeed == UpdateInquirer.DevicesJsonUpdateNeed.ALREADY_LATEST)
            {
                return UpdateDevicesJsonResult.ALREADY_LATEST;
            } else if (devicesJsonUpdateNeed == UpdateInquirer.DevicesJsonUpdateNeed.ERROR_DOWNLOAD)
            {
                return UpdateDevicesJsonResult.ERROR_DOWNLOAD;
            } else if (devicesJsonUpdateNeed == UpdateInquirer.DevicesJsonUpdateNeed.ERROR_COMPATIBILITY)
            {
                return UpdateDevicesJsonResult.ERROR_COMPATIBILITY;
            } else if (devicesJsonUpdateNeed == UpdateInquirer.DevicesJsonUpdateNeed.UPDATE_AVAILABLE)
            {
                updateDeclined = false;
                disp.Dispatch(delegate
                {
                    if (MessageBox.Show("A new version of " + appNames_.AppName + " definition file is available. Do you want to update? (Update is recommend)",
                                        appNames_.AppName,
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        updateDeclined = true;
                    }
                });

                // Declining leaves the existing configuration untouched and skips the backup as
                // well.
                if (updateDeclined)
                {
                    return UpdateDevicesJsonResult.NOT_WANTED;
                }

                // backup old config
                if (File.Exists(fn.ReadableDeviceConfigPath))
                {
                    try
                    {
                        // Example: local version 1.4 gives a backup named devices.1.4_ followed by
                        // 14 timestamp digits and .json, so repeated backups of one version stay
                        // distinct when made in different seconds.
                        string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                        string configName = Path.Combine(fn.BackupDriverDescriptionsFolder, "devices." + localConfigVersion + "_" + time + ".json");
                        File.Copy(fn.ReadableDeviceConfigPath, configName);
                    }
                    catch (Exception e)
                    {
                        // The path goes into the exception data before rethrowing so handlers can
                        // report which file failed; a failed backup aborts the update before the
                        // new file is written.
                        e.Data["path"] = fn.ReadableDeviceConfigPath;
                        throw;
                    }
                }

                // update new config to the same format as others
                try
                {
                    // The object written here is the one CheckForDevicesJsonUpdateNeed already
                    // downloaded, so no second download happens, and the whole file is replaced.
                    string jsonData = JsonConvert.SerializeObject(newObj, Formatting.Indented);
                    File.WriteAllText(fn.ReadableDeviceConfigPath, jsonData);

                    return UpdateDevicesJsonResult.SUCCESS;
                }
                catch (Exception e)
                {
                    e.Data["path"] = fn.ReadableDeviceConfigPath;
                    throw;
                }
            } else
            {
                // All four DevicesJsonUpdateNeed values return earlier, so this throws only for a
                // value none of the branches above handles.
                throw new Exception("Invalid updateDevicesJsonResult");
            }
        }
    }
} 
