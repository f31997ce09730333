/*
 * Pairs a read script with a write script; both are set only by the constructor and exposed
 * read-only.
 */
namespace driver_config_common.src.Driver.IO
{
    public class GroupHWInterfaceScripts
    {
        public Script read { get; private set; }
        public Script write { get; private set; }

        public GroupHWInterfaceScripts( Script read_, Script write_)
        {
            read = read_;
            write = write_;
        }
    }
}
