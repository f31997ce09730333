/*
 * Event argument classes raised during DALI work: a found bus item, a text message about address
 * reassignment, and raw bytes tagged with their direction.
 */
namespace driver_config_common.src.DriverInterfaces.DALI
{
    public class DaliDeviceFoundArgs : System.EventArgs
    {
        public DaliBusItem busItem { get; set; }
    }
    public class DaliAddressesReassignArgs : System.EventArgs
    {
        public string info { get; set; }
    }
    public class DaliActivityCallbackArgs : System.EventArgs
    {
        public Direction direction { get; set; }
        /// <summary>
        /// The raw bytes of one transfer; direction tells whether they were sent or received.
        /// </summary>
        public byte[] data { get; set; }
        public enum Direction
        {
            Transmit, Receive
        }
    }
}
