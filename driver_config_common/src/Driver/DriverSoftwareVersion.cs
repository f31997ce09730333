/*
 * Immutable driver software version with Major, Minor and an optional Dev part, built from numbers
 * or parsed from a dotted string. ToString writes the same "Major.Minor" or "Major.Minor.Dev" form
 * that the string constructor reads. Equals and GetHashCode use all three parts.
 */
using System;

namespace driver_config_common.src.Driver
{
    public class DriverSoftwareVersion
    {
        public uint Major { get; }
        public uint Minor { get; }
        public uint? Dev { get; }

        public override string ToString()
        {
            return Dev.HasValue ? $"{Major}.{Minor}.{Dev}" : $"{Major}.{Minor}";
        }

        public DriverSoftwareVersion(uint major, uint minor, uint? dev)
        {
            this.Major = major;
            this.Minor = minor;
            this.Dev = dev;
        }

        public DriverSoftwareVersion(string softwareVersion)
        {
            if (softwareVersion == null)
                throw new ArgumentNullException(nameof(softwareVersion));

            var arr = softwareVersion.Split('.');
            if (arr.Length == 2)
            {
                Major = uint.Parse(arr[0]);
                Minor = uint.Parse(arr[1]);
            }
            else if(arr.Length == 3)
            {
                Major = uint.Parse(arr[0]);
                Minor = uint.Parse(arr[1]);
                Dev = uint.Parse(arr[2]);
            }
            else
            {
                throw new ArgumentException($"softwareVersion '{softwareVersion}' is not of form x.x.x or y.y ");
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as DriverSoftwareVersion;
            return other != null && other.Dev == Dev && other.Major == Major && other.Minor == Minor;
        }

        public override int GetHashCode()
        {
            // Sums the parts' hashes, with a null Dev hashing to 0, so versions that are equal
            // under Equals get equal sums.
            return Major.GetHashCode() + Minor.GetHashCode() + Dev.GetHashCode();
        }
    }
}
