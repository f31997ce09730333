/*
 * Works out which fixed-size blocks of a byte buffer need writing and what each block should
 * contain, keyed by block index. It either splits the whole buffer into blocks or builds only the
 * blocks touched by individual byte changes. Each touched block starts as a copy of the original
 * block with the changes applied, so the original buffer is never modified.
 */
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.DriverInterfaces.NFC
{	
    public class BufferWriteOptimizer : IBufferWriteOptimizer
    {
        private readonly uint blockSize;

        public BufferWriteOptimizer(uint block_size)
        {
            this.blockSize = block_size;
        }

        public Dictionary<uint, byte[]> CalculateBlocksToWrite(List<byte> original_buffer, Dictionary<uint, byte> modified_values, IEnumerable<uint> skip_block_idx)
        {
            var blocks_to_be_modified = new Dictionary<uint, byte[]>();
            // In this branch the skip list is ignored, and a trailing partial block is dropped;
            // for example, 70 bytes with a block size of 16 give blocks 0 to 3, and the last 6
            // bytes are not written.
            if (modified_values == null) // Write whole buffer
            {
                long blockCount = original_buffer.Count / blockSize;
                for (int i = 0; i < blockCount; i++)
                {
                    byte[] block = original_buffer.GetRange(i * (int)blockSize, (int)blockSize).ToArray();
                    blocks_to_be_modified.Add((uint)i, block);
                }
            }
            else
            {
                foreach (var kv in modified_values)
                {
                    uint byteIdx = kv.Key;
                    byte byteVal = kv.Value;

                    // For example, with a block size of 4, byte index 10 maps to block 2 at offset
                    // 2. Changes falling in a skipped block are dropped silently, and
                    // skip_block_idx must be non-null here.
                    uint blockIdx = byteIdx / blockSize;
                    uint blockByteIdx = byteIdx % blockSize;
                    if(skip_block_idx.Contains(blockIdx))
                    {
                        continue;
                    }
                    if (blocks_to_be_modified.ContainsKey(blockIdx))
                    {
                        blocks_to_be_modified[blockIdx][blockByteIdx] = byteVal;
                    }
                    else
                    {
                        // A block that would run past the end of the buffer makes GetRange throw
                        // ArgumentException.
                        byte[] block = original_buffer.GetRange((int)blockIdx * (int)blockSize, (int)blockSize).ToArray();
                        block[blockByteIdx] = byteVal;
                        blocks_to_be_modified.Add(blockIdx, block);
                    }
                }
            }

            return blocks_to_be_modified;
        }
    }
}
