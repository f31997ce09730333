/*
 * Asks an UpdateInquirer whether an update exists and turns the answer into a console message and
 * an InquireResult. The error flag is checked before the update flag, so a failed query reports
 * Error even if updateAvailable came back true. All three messages are written at Normal severity.
 * The class takes the concrete ColoredConsole rather than IColoredConsole.
 */
using driver_config_common.src.Updating;

namespace driver_config_common.src.CommandLine
{
    public class CommandLineUpdateInquirer
    {
        private readonly UpdateInquirer inquirer;
        private readonly ColoredConsole console;

        public enum InquireResult { Error, UpdateAvailable, NoUpdateAvailable};
        public CommandLineUpdateInquirer(UpdateInquirer inquirer, ColoredConsole console)
        {
            this.inquirer = inquirer;
            this.console = console;
        }
        public InquireResult InquireWithUserMsg()
        {
            (bool noErrors, bool updateAvailable) = inquirer.HasAnyUpdate();
            if (!noErrors)
            {
                console.WriteLine("Error during query of update information");
                return InquireResult.Error;
            }
            else if (updateAvailable)
            {
                console.WriteLine("An update is available. Run in UI mode to update.");
                return InquireResult.UpdateAvailable;
            }
            else
            {
                console.WriteLine("The program is up to date");
                return InquireResult.NoUpdateAvailable;
            }
        }
    }
}
