using System.IO;
namespace RenreVia.Cameras.NewDirectShow {
    /// <summary>
    /// Taken from the C port of the CRC32 algorithm:
    /// http://bytes.com/topic/c/answers/215929-crc32-checksum-code-working-well
    /// </summary>
    public class CRC32 {
        /// <summary>
        /// Pre-Computed CRC-32 Lookup table
        /// </summary>
        private readonly uint[] crc32Table;
        /// <summary>
        /// the size of the input buffer
        /// </summary>
        private const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Reads the provided stream as a stream of bytes, computing the CRC hash
        /// </summary>
        /// <param name="stream">The stream to read</param>
        /// <returns>The computed CRC value for the provided stream</returns>
        public uint GetCrc32(Stream stream) {
            //Initialize the CRC with 0xffffffff (to avoid the 
            //(well-known) problem of leading zero bytes) 
            uint crc32Result = 0xFFFFFFFF;

            //We'll read the input provided in BUFFER_SIZE long chunks 
            var buffer = new byte[BUFFER_SIZE];
            const int size = BUFFER_SIZE;

            //Read stream (in BUFFER_SIZE long chunks) 
            int count = stream.Read(buffer, 0, size);
            // A Read that returns fewer bytes than requested is handled; only a return of 0 ends
            // the loop, and an empty stream gives ~0xFFFFFFFF = 0.
            while (count > 0) {
                //We will now loop one byte at a time through our buffer 
                for (int i = 0; i < count; i++) {
                    //Take the least significant byte of the CRC result and XOR it with 
                    //the byte we read from the stream, redundancy check byte... 
                    //then we shift right, since we already took the least significant byte 
                    //and we XOR this with the pre-computed value at the index of the crc32Result 
                    crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                }

                //Continue to read the next buffer sample from the input stream 
                count = stream.Read(buffer, 0, size);
            }

            //We are done, so invert bits and return the result 
            return ~crc32Result;
        }

        /// <summary>
        /// Initialise the CRC32 lookup table
        /// </summary>
        public CRC32() {
            //These is the magic number (0xedb88320) given to us by 
            //whoever made this up in the first place 
            const uint ulPolynomial = 0xEDB88320;

            //The number of bytes we will decode (2^8 bytes in an 8-bit byte) 
            crc32Table = new uint[256];

            //Loop through all the "possible" bytes we could encounter 
            for (uint i = 0; i < 256; i++) {
                //Start the decoding value for this byte 
                uint value = i;

                //Each byte we encounter will have its bits looked at 
                //then decoded based on the value present in those bits. 
                //Standard byte is 8-bit, or 8-locations 
                for (uint j = 8; j > 0; j--) {
                    //Check if the least significant bit is one 
                    if ((value & 1) == 1)
                        //The value for this 8-bit "location" is based on the 
                        //following shifting and XOR operation with the magic number 
                        value = (value >> 1) ^ ulPolynomial;
                    else
                        //Just keep shifting to the next bit 
                        value >>= 1;
                }

                //Assign the decoded value to the lookup table 
                crc32Table[i] = value;
            }
        }
    }
}
