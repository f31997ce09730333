/*
 * Stands in for a physical tag using a JSON file with "data" (a flat byte list, 4 bytes per block)
 * and "uid" fields. Every call re-reads the file, and every write rewrites the whole file, so no
 * state is kept in memory. Operations report success without checking anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using driver_config_common.src.DriverInterfaces.DALI;
using driver_config_common.src.Driver.DeviceParameterMaps;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    class ISOTagFileDouble : I_ISOTag
    {
        private FileInfo file;

        public ISOTagFileDouble(FileInfo file_)
        {
            this.file = file_;
        }

        public string Uid { get { return GetTag().Uid; } }

        public byte GetLastISOErrorCode() 
        { 
            return 0; //NoError
        }

        public bool PresentPasswordNo1(uint pw) 
        {
            return true;
        }

        public uint Read(byte blockAddress, out byte[] data)
        {
            // Block n covers list bytes 4n to 4n+3. A block beyond the end of the list makes
            // GetRange throw instead of returning a status.
            data = GetTag().Data.GetRange(blockAddress * 4, 4).ToArray();
            return (uint)FeigResult.SUCCESS;
        }

        public bool ResetToReady() 
        {
            return true;
        }

        public uint Write(byte blockAddress, byte[] data)
        {
            var tag = GetTag();
            // The 4 old bytes are removed and all of data is inserted. A data array of another
            // length therefore changes the list size and shifts every later block.
            tag.Data.RemoveRange(blockAddress * 4, 4);
            tag.Data.InsertRange(blockAddress * 4, data);
            WriteTag(tag);
            return (uint)FeigResult.SUCCESS;
        }
        private void WriteTag(FakeTag tag)
        {  
            var json = JsonConvert.SerializeObject(tag, Formatting.Indented);

            File.WriteAllText(file.FullName, json);
        }

        private FakeTag GetTag()
        {
            return FakeTag.FromJson(File.ReadAllText(file.FullName));
        }

        public int GetBlockSecurityStatus(uint block_index, out byte[] blockSecurityStatus)
        {
            // Reports one zero status byte for any block index.
            blockSecurityStatus = new byte[] { 0 };
            return 0;
        }

        class FakeTag
        {
            [JsonProperty("data")]
            public List<byte> Data { get; set; }

            [JsonProperty("uid")]
            public string Uid { get; set; }

            public static FakeTag FromJson(string json) => JsonConvert.DeserializeObject<FakeTag>(json, Converter.Settings);
        }
    }
}
