/*
 * Asks the user for batch programming settings through a modal window run on the dispatcher. It
 * returns those settings, or null when the window reports no success.
 */
using ZalviRel;
using NLog;

namespace ZalviRel.UI
{
    internal class BatchSizeSettingsProvider : IBatchSizeSettingsProvider
    {
        public BatchSizeSettingsProvider(driver_config_common.src.MVVM.IDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Produces the batch programming settings needed for programming successfully.
        /// Locks caller thread until complete.
        /// </summary>
        /// <returns></returns>
        public BatchSizeSettings PopupBatchSizeSettings()
        {
            BatchSizeSettings results = null;
            // The window is created and shown inside the dispatched delegate. results is written
            // there and read after Dispatch returns, so the null check below relies on the
            // delegate having run to completion.
            dispatcher.Dispatch(() =>
                {
                    var window = new Elvotra.BatchSizeInputWindow();
                    window.ShowDialog();
                    if (!window.IsSuccess())
                        return;

                    results = window.Results;
                }
            );


            // Return only if results are populated
            if (results == null) return null;

            // Logs, for example, "... Batch 10, BulkEnable True, Bulk 4".
            logger.Debug("Batch size input window succesfully executed: Batch " + 
                    string.Format("{0}, BulkEnable {1}, Bulk {2}", 
                    results.TotalNumberOfDrivers,
                    results.BulkProgrammingEnabled,
                    results.DriversToProgramInParallel
                ));
            return results;
        }


        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly driver_config_common.src.MVVM.IDispatcher dispatcher;
    }
}
