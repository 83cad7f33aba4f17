/*
 * Converts single bytes between binary nibble values and their ASCII hex digit characters, and
 * between binary and packed BCD. The ASCII helpers work on one digit at a time, and the array
 * methods call them in pairs with the high nibble first.
 */
namespace CommonNamespace
{
    class CodeConverter
    {
        /// <summary>
        /// Maps a hex digit character to its value from 0 to 15. For letters (high nibble 0x40 or
        /// 0x60), adding 9 before masking gives the right value: 'B' 0x42 becomes 0x4B, then 0x0B.
        /// Digit '7' 0x37 is masked straight to 0x07.
        /// </summary>
        public static byte ascii_bin(byte par)
        {
            if ((par & 0xF0) == 0x40 || (par & 0xF0) == 0x60)
            {
                par += 0x09;
            }

            par &= 0x0F;

            return par;
        }

        //Преобразование binary в ASCII
        public static byte bin_ascii(byte par)
        {
            // Values above 9 become uppercase letters: 0x0C gives (0x0C-9)|0x40 = 0x43 'C'. Values
            // 0..9 get 0x30 added as a bit, so 5 gives '5'.
            if (par > 0x09)
            {
                par = (byte)((par - 0x09) | 0x40);
            }
            else
            {
                par |= 0x30;
            }

            //Приведения к байту и выход
            return par;
        }

        public static void AsciiByteToBinByte(byte[] srcBuf, int srcOffset, byte[] destBuf, int destOffset)
        {
            int i = 0;
            byte[] asc = new byte[2];

            // Reads two characters, and the first becomes the high nibble: "3A" gives 0x3A.
            for (i = 0; i < 2; i++) asc[i] = ascii_bin(srcBuf[srcOffset + i]);

            destBuf[destOffset] = (byte)((asc[0] << 4) | asc[1]);
        }

        public static void AsciiByteToBinByte(char[] srcCBuf, int srcOffset, byte[] destBuf, int destOffset)
        {
            int i = 0;
            byte[] srcBuf = new byte[srcCBuf.Length];

            // Copies the whole char array, keeping only the low 8 bits of each char, then reuses
            // the byte overload.
            for (i = 0; i < srcCBuf.Length; i++) srcBuf[i] = (byte)srcCBuf[i];

            AsciiByteToBinByte(srcBuf, srcOffset, destBuf, destOffset);
        }

        public static void BinByteToAsciiByte(byte[] srcBuf, int srcOffset, byte[] destBuf, int destOffset)
        {
            int i = 0;
            byte[] bit = new byte[2] { 4, 0 };

            // The shifts 4 then 0 write the high nibble first: 0x3A gives "3A".
            for (i = 0; i < 2; i++) destBuf[destOffset + i] = bin_ascii((byte)((srcBuf[srcOffset] >> bit[i]) & 0x0F));
        }

        //Преобразование в BCD
        public static byte BinByteToBcdByte(byte Src)
        {
            byte Dst;

            // Stores tens in the high nibble and units in the low nibble: 45 gives 0x45.
            Dst = (byte)((Src / 10) << 4 | (Src % 10));
            return Dst;
        }

        //Преобразование из BCD   
        public static byte BcdByteToBinByte(byte Src)
        {
            byte Dst;

            // Reverses the packing: 0x45 gives 4*10+5 = 45.
            Dst = (byte)(((Src >> 4) * 10) + (Src & 0x0F));
            return Dst;
        }
    }
}
