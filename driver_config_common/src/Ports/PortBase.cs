/*
 * Base for ports: subclasses supply open, close and presence checks, and set lastError for
 * reporting.
 */
namespace driver_config_common.Ports
{
    public abstract class PortBase : ICompatiblePort
    {
        public virtual string PortName => this.GetName();
        protected PortError lastError = PortError.no_error;

        /// <summary>
        /// Read-and-clear: a second call returns no_error until a subclass sets lastError again.
        /// </summary>
        public virtual PortError GetLastError()
        {
            PortError tmp = this.lastError;
            this.lastError = PortError.no_error;
            return tmp;
        }

        public abstract void Close();

        public abstract void Dispose();

        public abstract bool GetDevicePresent();

        public abstract string GetName();

        public abstract bool IsOpen();

        public abstract bool Open();
    }
}
