/*
 * Splits update handling into an inquirer that reports available program or device-description
 * updates and an updater that applies them.
 */
using Newtonsoft.Json.Linq;
using System;

namespace driver_config_common.src.Updating
{
    public interface IUpdateInquirer
    {
        (bool, string, string) CheckForProgramUpdates();
        (UpdateInquirer.DevicesJsonUpdateNeed, JObject, Version) CheckForDevicesJsonUpdateNeed();
    }

    public interface IUpdater
    {
        bool CheckAndUpdateProgram();
        Updater.UpdateDevicesJsonResult AutoUpdateDevicesJson();
    }
}
