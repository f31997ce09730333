/*
 * Keeps a DALI port receiving in the background. The constructor subscribes the caller's callback
 * to the port's transaction event, opens the port if needed and starts a task that calls Recv
 * repeatedly until cancelled. Stop, or the finalizer if Stop never ran, unsubscribes the callback,
 * cancels the loop and closes the port, and the finished flag makes this happen once. The loop
 * disposes the cancellation source itself when it exits, so Stop has to cope with it being gone.
 */
using driver_config_common.Ports;
using driver_config_common.src.DriverInterfaces.DALI;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace driver_config_common.src.Ports
{
    public class PortPoller
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private bool finished;
        
        private Task task;
        private CancellationTokenSource _cts;
        private DaliActivityCallback cb;

        private ICompatibleDaliPort port { get; }

        public PortPoller(ICompatibleDaliPort compatibleDaliPort, DaliActivityCallback callback)
        {
            this.port = compatibleDaliPort;
            // Subscribed before the port is opened, so the failure path below must undo the
            // subscription.
            port.DaliTransactionHappened += callback;

            this.cb = callback;

            if (!port.IsOpen())
            {
                if (!port.Open())
                {
                    // Nothing was started, so the finalizer must not close the caller's port.
                    port.DaliTransactionHappened -= callback;
                    GC.SuppressFinalize(this);
                    throw new TimeoutException("Couldn't open port");
                }
            }

            // Create the cancelation token and the cancelation source, so we have control over our task.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            task = Task.Run(() => Loop(token));
        }

        ~PortPoller()
        {
            if (!this.finished)
            {
                Stop();
            }
        }

        public void Stop()
        {
            logger.Trace("Requested to stop, "+(this.finished ? "but this object is already finished" : "haven't stopped yet"));

            if (!this.finished)
            {
                this.port.DaliTransactionHappened -= cb;
                // _cts is null once the loop has ended and disposed it, which may happen meanwhile.
                try
                {
                    _cts?.Cancel();
                }
                catch (ObjectDisposedException) { }
                // Closed after cancellation is requested. Any IOException that Recv then raises is
                // swallowed by the loop, which goes on to the cancellation check.
                this.port.Close();
                this.finished = true;
            }
        }
        
        private void Loop(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    try
                    {
                        // IOExceptions from Recv are swallowed so a failed read doesn't end
                        // polling. Any other exception is logged and ends the loop.
                        this.port.Recv();
                    }
                    catch (System.IO.IOException)
                    {

                    }
                   
                    // Cancellation is checked only after Recv returns, so a stop takes effect once
                    // the current receive completes.
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                logger.Info("Polling task stopped");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            // Reached on every exit from the loop, because both catch blocks fall through to here.
            _cts.Dispose();
            _cts = null;
        }


    }
}
