using System;

using Microsoft.Xna.Framework.Graphics;
using WellaNor;

namespace TrafficTrouble
{
    /// <summary>
    /// Represents a collection of booleans stored in a set of bytes.
    /// </summary>
    public struct BitField
    {
        private const int BITS_IN_BYTE = 8;

        /// <summary>
        /// This is an array, so copies of this struct share the same bits, and setting a bit
        /// through one copy shows in all of them.
        /// </summary>
        private byte[] Bytes;
        private int _count;

        /// <summary>
        /// Indexer to get an item of the BitField. This method is costly.
        /// </summary>
        /// <param name="index">The index of the boolean to retrieve.</param>
        /// <returns>The boolean at the given index.</returns>
        public bool this[int index]
        {
            get
            {
                // Checking against Count, not the array length, keeps the padding bits of the last
                // byte out of reach. A default BitField has Count 0, so every index throws here
                // before its null array is read.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");

                // Bits are stored most significant first. Index 10 is byte 1, bit 2, which the
                // shift of 8 - 2 - 1 = 5 reads as mask 0x20.
                int byteIndex = index / BITS_IN_BYTE; // Get the byte index.
                int bitInByte = index % BITS_IN_BYTE; // Get the actual "boolean" index.

                // Get the byte.
                byte byteValue = Bytes[byteIndex];

                // Strip everything in the byte out but the boolean we want.
                // Cast to a 1 (true, byte) or a 0 (false, byte).
                byte flag = (byte)((byteValue >> (BITS_IN_BYTE - bitInByte - 1)) & 1);

                // Return the boolean we want.
                return flag != 0;
            }
            set
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");

                int byteIndex = index / BITS_IN_BYTE; // Get the byte index.
                int bitInByte = index % BITS_IN_BYTE; // Get the actual "boolean" index.

                byte byteValue = Bytes[byteIndex];
                // Generate a byte where the boolean in question is the only thing true in the byte.
                byte flag = (byte)(1 << (BITS_IN_BYTE - bitInByte - 1));

                // Combine the two bytes, if using OR up the boolean, if using AND down the boolean.
                byte combined = (byte)(value ? byteValue | flag : byteValue & ~flag);

                // Save the individual byte in question.
                Bytes[byteIndex] = combined;
            }
        }

        /// <summary>
        /// Gets the length of the BitField in Booleans (as opposed to bytes.)
        /// </summary>
        public int Count
        {
            get { return _count; }
            private set { _count = value; }
        }

        /// <summary>
        /// Constructs a new BitField with a given number of bools.
        /// </summary>
        /// <param name="numBools">The number of bools to maintain.</param>
        public BitField(int numBools)
        {
            // A negative size gives an empty field with Count 0.
            if (numBools < 0)
                numBools = 0;

            // Count keeps the requested number while the storage below rounds up to whole bytes,
            // so 10 bools take 16 bits, or 2 bytes.
            _count = numBools;

            // Add an extra byte if we can't squash all the bools into whole byte.
            if (numBools % BITS_IN_BYTE != 0)
                numBools += BITS_IN_BYTE - (numBools % BITS_IN_BYTE);

            // Set the number of bytes to be used for storage.
            int numBytes = numBools / BITS_IN_BYTE;

            // Create the byte array for storage.
            Bytes = new byte[numBytes];
        }

        /// <summary>
        /// Constructs a new BitField with a given collection of booleans.
        /// </summary>
        /// <param name="bools">The collection of booleans.</param>
        public BitField(bool[] bools)
        {
            _count = bools.Length;

            Bytes = new byte[_count];

            // Going through the indexer puts each bool in the same bit order the getter reads.
            for (int i = 0; i < bools.Length; i++)
                this[i] = bools[i];
        }
    }
}
