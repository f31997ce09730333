/*
 * Converts Infineon NLM CLO reference points to and from their stored bytes. Eight points are kept
 * as two sets of four, and the work on each set is left to an IInfineonClo4RefPointSerializer.
 * Reading and writing use the same order, first set then second, so bytes written here read back
 * into the same eight points. FourReferenceBytes carries one set: its shared duty-cycle byte and
 * its full bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    /// <summary>
    /// Splits eight reference points into two sets of four. Each set shares one duty-cycle byte and
    /// four full reference bytes.
    /// </summary>
    internal class AllCloRefPointSerializer : IAllCloRefPointSerializer
    {

        /// <summary>
        /// Converts one set of four points and does all per-point packing.
        /// </summary>
        private readonly IInfineonClo4RefPointSerializer referencePointSerializer;
        public AllCloRefPointSerializer(IInfineonClo4RefPointSerializer referencePointSerializer)
        {
            this.referencePointSerializer = referencePointSerializer;
        }
        public List<(uint dc, uint otc)> GetReferencePointValues(InfineonRefPointBytes bytes)
        {
            // The result holds the first set's points before the second set's.
            var refPoints = new List<(uint,uint)>();
            // Bytes 0 to 3 pair with duty_cycle_1_to_4 and bytes 4 to 7 pair with
            // duty_cycle_5_to_8.
            var fullBytesFirst =
                bytes.ref_point_bytes.Take(4).ToArray();
            // If ref_point_bytes holds fewer than eight bytes, Take and Skip just return fewer,
            // and no exception is thrown here.
            var fullBytesSecond =
                bytes.ref_point_bytes.Skip(4).Take(4).ToArray();

            refPoints.AddRange(
                    referencePointSerializer
                        .Get4ReferencePoints((bytes.duty_cycle_1_to_4, fullBytesFirst))
                );
            refPoints.AddRange(
                    referencePointSerializer
                        .Get4ReferencePoints((bytes.duty_cycle_5_to_8, fullBytesSecond))
                );
            
            return refPoints;
        }

        public InfineonRefPointBytes GetReferencePointBytes((uint dc, uint otc)[] refPointsValues)
        {
            // Points beyond the eighth are ignored. Fewer than eight points means the second set
            // of four gets fewer points.
            var fourFirst = refPointsValues.Take(4);
            var fourSecond = refPointsValues.Skip(4).Take(4);
            // Given six points, for example, the first set gets points one to four and the second
            // gets points five and six.
            var firstFour = referencePointSerializer.GetFullBytesFor4RefPoints(fourFirst);
            var secondFour = referencePointSerializer.GetFullBytesFor4RefPoints(fourSecond);

            var fullBytes = new List<byte>();
            // The order must match reading: the first four bytes come first.
            fullBytes.AddRange(firstFour.full_ref_bytes);
            fullBytes.AddRange(secondFour.full_ref_bytes);

            // The first set's duty-cycle byte fills the first slot and the second set's fills the
            // second, the reverse of GetReferencePointValues.
            return new InfineonRefPointBytes(firstFour.dc_tops_byte, secondFour.dc_tops_byte, fullBytes);
        }
    }
    /// <summary>
    /// One set of four points as stored: a duty-cycle byte shared by the set and the set's full
    /// reference bytes.
    /// </summary>
    internal struct FourReferenceBytes
    {
        public byte dc_tops_byte;
        public byte[] full_ref_bytes;

        public FourReferenceBytes(byte dc_top_nibbles, byte[] full_ref_bytes)
        {
            dc_tops_byte = dc_top_nibbles;
            this.full_ref_bytes = full_ref_bytes;
        }

        public override bool Equals(object obj)
        {
            // EqualityComparer<byte[]>.Default compares array references, so two values whose
            // arrays have the same contents are equal only if they share one array.
            return obj is FourReferenceBytes other &&
                   dc_tops_byte == other.dc_tops_byte &&
                   EqualityComparer<byte[]>.Default.Equals(full_ref_bytes, other.full_ref_bytes);
        }

        public override int GetHashCode()
        {
            var hashCode = -48894322;
            hashCode = hashCode * -1521134295 + dc_tops_byte.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(full_ref_bytes);
            return hashCode;
        }

        public void Deconstruct(out byte dc_top_nibbles, out byte[] full_ref_bytes)
        {
            dc_top_nibbles = this.dc_tops_byte;
            full_ref_bytes = this.full_ref_bytes;
        }

        /// <summary>
        /// These conversions let a plain (byte, byte[]) tuple stand wherever FourReferenceBytes is
        /// expected, and the reverse.
        /// </summary>
        public static implicit operator (byte, byte[])(FourReferenceBytes value)
        {
            return (value.dc_tops_byte, value.full_ref_bytes);
        }

        public static implicit operator FourReferenceBytes((byte, byte[]) value)
        {
            return new FourReferenceBytes(value.Item1, value.Item2);
        }
    }
}
