using System.Collections.Generic;
using System.IO;
using driver_config_common.src.DriverInterfaces.NFC;
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;

namespace driver_config_common.Ports
{
    /// <summary>
    /// NFC port backed by folders on disk, used to test without a reader. Each file in the st
    /// folder becomes a ElvotraTag, and each file in the nlm folder becomes a ElvotraInfineonTag.
    /// </summary>
    class NFCPortFileDouble : IPortNFC
    {
        private readonly string base_dir;
        private string st_dir { get => Path.Combine(this.base_dir, "st"); }
        private string nlm_dir { get => Path.Combine(this.base_dir, "nlm"); }
        private IBootstrapperFactory bootstrapperFactory;

        public NFCPortFileDouble(string base_dir_, IBootstrapperFactory factory)
        {
            this.base_dir = base_dir_;
            this.bootstrapperFactory = factory;
        }

        public string PortName => "File (NFC)";

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// GetElvotraTags never returns null, so this returns true even when both folders are
        /// empty. It throws instead if a folder is missing.
        /// </summary>
        public bool GetDevicePresent()
        {
            return GetElvotraTags() != null;
        }

        public List<IElvotraTag> GetElvotraTags()
        {
            // Both folders must exist. GetFiles throws DirectoryNotFoundException when a directory
            // is absent.
            DirectoryInfo ST = new DirectoryInfo(st_dir);
            DirectoryInfo nlm = new DirectoryInfo(nlm_dir);

            FileInfo[] stFiles = ST.GetFiles("*", SearchOption.TopDirectoryOnly);
            FileInfo[] nlmFiles = nlm.GetFiles("*", SearchOption.TopDirectoryOnly);

            // One preparer instance is shared by all tags created in this call.
            FileTagPreparer preparer = new FileTagPreparer();
            
            List<IElvotraTag> tags = new List<IElvotraTag>();
            // Tags from st come before tags from nlm, and within each folder the order follows the
            // file system's enumeration order.
            foreach (FileInfo file in stFiles)
            {//lets iterate throuh files
                tags.Add(new ElvotraTag(new ISOTagFileDouble(file), bootstrapperFactory, preparer));
            }
            foreach (FileInfo file in nlmFiles)
            {//lets iterate throuh files
                tags.Add(new ElvotraInfineonTag(new ISOTagFileDouble(file), preparer));
            }

            return tags;
        }

        public PortError GetLastError()
        {
            return PortError.no_error;
        }

        public string GetName()
        {
            return this.PortName;
        }

        /// <summary>
        /// The port has no real connection state, so open and closed always report true.
        /// </summary>
        public bool IsOpen()
        {
            return true;
        }

        public bool Open()
        {
            return true;
        }

        public void SetRF(bool on)
        {
        }
    }
}
