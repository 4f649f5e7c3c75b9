/*
 * Writes a minimal archive in one pass: a 32-byte header, the file data, a four-entry hash table
 * and a one-entry block table. Every offset therefore follows from the data length. The
 * cryptographic table is built once into a static field. hash uses it to choose the file's slot
 * and fill its two name checks, and encrypt uses it to scramble both tables with keys hashed from
 * their names.
 */
using System;
using System.IO;
using System.Text;

namespace s2maFromCache
{
    // Writes an MPQ archive (format 1) that holds one uncompressed file,
    // since Debian's smpq and StormLib's own write calls abort here.
    static class mpqWriter
    {
        static readonly uint[] cryptTable = makeCryptTable();

        /// <summary>
        /// Fills five blocks of 256 entries, one per hash type. Each entry takes its high 16 bits
        /// from one seed step and its low 16 bits from the next, so the loop order fixes every
        /// value.
        /// </summary>
        static uint[] makeCryptTable()
        {
            uint[] table = new uint[0x500];
            uint seed = 0x00100001;
            for (uint index1 = 0; index1 < 0x100; index1++)
            {
                for (uint i = 0, index2 = index1; i < 5; i++, index2 += 0x100)
                {
                    seed = (seed * 125 + 3) % 0x2AAAAB;
                    uint high = (seed & 0xFFFF) << 16;
                    seed = (seed * 125 + 3) % 0x2AAAAB;
                    table[index2] = high | (seed & 0xFFFF);
                }
            }
            return table;
        }

        static uint hash(string text, uint hashType)
        {
            uint seed1 = 0x7FED7FED, seed2 = 0xEEEEEEEE;
            foreach (char c in text.ToUpperInvariant())
            {
                seed1 = cryptTable[hashType * 0x100 + c] ^ (seed1 + seed2);
                seed2 = c + seed1 + seed2 + (seed2 << 5) + 3;
            }
            return seed1;
        }

        /// <summary>
        /// Works in place and in order: the key changes after each word and the seed takes in the
        /// plain word, so each word depends on all before it.
        /// </summary>
        static void encrypt(uint[] data, uint key)
        {
            uint seed = 0xEEEEEEEE;
            for (int i = 0; i < data.Length; i++)
            {
                seed += cryptTable[0x400 + (key & 0xFF)];
                uint plain = data[i];
                data[i] = plain ^ (key + seed);
                key = ((~key << 0x15) + 0x11111111) | (key >> 0x0B);
                seed = plain + seed + (seed << 5) + 3;
            }
        }

        public static void write(string path, string fileName, string content)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            const uint hashEntries = 4;
            uint[] hashTable = new uint[hashEntries * 4];
            // The three unused slots stay all ones, which readers take as free entries.
            Array.Fill(hashTable, 0xFFFFFFFF);
            uint slot = hash(fileName, 0) % hashEntries;
            hashTable[slot * 4] = hash(fileName, 1);
            hashTable[slot * 4 + 1] = hash(fileName, 2);
            hashTable[slot * 4 + 2] = 0; // locale and platform
            hashTable[slot * 4 + 3] = 0; // block index
            uint[] blockTable = { 32, (uint)data.Length, (uint)data.Length, 0x80000000 };
            encrypt(hashTable, hash("(hash table)", 3));
            encrypt(blockTable, hash("(block table)", 3));

            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // For example, 100 bytes of content put the hash table at 132 and the block table
                // at 196, and give an archive size of 212.
                uint hashTablePos = 32 + (uint)data.Length;
                writer.Write(0x1A51504D); // "MPQ\x1A"
                writer.Write(32);
                writer.Write(hashTablePos + hashEntries * 16 + 16);
                writer.Write((ushort)0); // format 1
                writer.Write((ushort)3); // 4096 byte sectors
                writer.Write(hashTablePos);
                writer.Write(hashTablePos + hashEntries * 16);
                writer.Write(hashEntries);
                writer.Write(1);
                writer.Write(data);
                foreach (uint value in hashTable)
                {
                    writer.Write(value);
                }
                foreach (uint value in blockTable)
                {
                    writer.Write(value);
                }
            }
        }
    }
}
