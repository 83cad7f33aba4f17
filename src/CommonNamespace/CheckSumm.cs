using System;

namespace CommonNamespace
{
	/*=================================================================
	; Варианты полиномов:
	;
	; CRC-8 "1-Wire":
	;   X**8+ X**5+ X**4+ X**0 
	; CRC-16 "USB":
	;	X**16+X**15+X**2+X**0
	; CRC-16 "MODBUS":
	;	X**16+X**15+X**2+X**0
	; CRC-16 "CCITT":
	;	X**16+X**12+X**5+X**0
	; CRC-16 "LSB":
	;	X**16+X**14+X**13+X**11+X**10+X**8+X**5+X**4+X**2+X**1+X**0
	; CRC-16 "MSB":
	;	X**16+X**12+X**5+X**0
	;
	; CRC-32:
	;	X**32+X**26+X**23+X**22+X**16+X**12+X**11+X**10+
	;	     X**8+X**7+X**5+X**4+X**2+X**1+X**0
	;
	;=================================================================
	; Характеристики:
	;
	; Width:
	;   Polynomials: X**24+X**23+X**6+X**5+X**0=(8,16)
	; Check ASCII string "123456789"
	; Check hex bytes 31 32 33 34 35 36 37 38 39
	; 
	; Poly  width    Init    RwImp   RefData   
	; 07    8bit     00,?    false   false     result=0xF4
	; 8005  16bit    0000    true    false     result=0xBB3D
	; 1021  16bit    0000    true    false     result=0x31C3
	; 1021  16bit    FFFF    true    false     result=0x29B1
	; 1021  16bit    FFFF    false   false     result=0x4C06
	; 8005  16bit    0000    false   true      result=0xFEE8
	; 1021  16bit    0000    false   false     result=0xE5CC
	; EDB88320       FFFFFFFF         true      result=0xCBF43926
	; 04C11DB7       FFFFFFFF         false     result=0x89A1897F
	; 
	*=================================================================
	*/
	class CheckSumm
	{
        #region Consts
		/// <summary>
		/// Reflected CRC-32 with initial value all ones.
		/// </summary>
		public const ulong CRC32_Pre = 0xFFFFFFFF;
		public const ulong CRC32_Pnom = 0xEDB88320;
		public const ulong CRC32_XOR = 0xFFFFFFFF;
		#endregion        
        /*======================================================================
		 * NAME    : Crc16
		 * PURPOSE : Вычисление CRC
		 * INPUTS  : 
		 * RETURNS : 
		 *---------------------------------------------------------------------*/
        public static UInt16 Crc16(Byte[] Data, int size)
        {
            Byte r;
            int len = size;
            ushort CRC = 0xFFFF;
            int p = 0;

            while (len > 0)
            {
                // Same as XOR-ing the byte into the low byte of CRC; the high byte passes through
                // unchanged.
                CRC = (ushort)((CRC & 0xFF00) + ((CRC & 0xFF) ^ Data[p]));
                for (r = 0; r < 8; r++)
                    if ((CRC & 0x0001) == 1)
                    {
                        CRC = (ushort)((CRC >> 1) ^ 0xA001);
                    }
                    else
                    {
                        CRC = (ushort)(CRC >> 1);
                    }
                len--; p++;
            }
            return CRC;
        }
	    /*======================================================================
	     * NAME    : Crc
	     * PURPOSE : Подсчет контрольной суммы
	     * INPUTS  : Data - фрейм
	     * RETURNS : 8-ми битовое значение контрольной суммы
	     *---------------------------------------------------------------------*/
		public static Byte Crc(Byte[] Data, int length)
		{
			ushort temp;
			Int16	i;
			temp = 0;
	
			for(i=0; i< length; i++)
			{
				temp += Data[i];
			}
            // temp may wrap at 65536; only its low byte counts.
            Byte ret = (Byte)(~temp + 1);
			return ret;
		}
		/*======================================================================
		 * NAME    : CRC32
		 * PURPOSE : CRC32
		 * INPUTS  : Data - указатель на область памяти
		 *         : len - количество байт для подсчёта
		 * RETURNS : Успешность подсчёта CRC32
		 *---------------------------------------------------------------------*/
		public static bool CRC32(Byte[] Data, ulong len)
		{
			ulong i;
			ulong	CRC32_Work = CRC32_Pre;
			for(i = 0; i < len; i++)
			{
				CRC32_Work = CRC32_Calc_Byte(Data[i], CRC32_Work);
			}
			if (CRC32_Check(CRC32_Work)) return true;
			return false;
		}
		/*======================================================================
		 * NAME    : CRC32_Calc_Byte
		 * PURPOSE : 
		 * INPUTS  : 
		 * RETURNS : 
		 *---------------------------------------------------------------------*/
		public static ulong CRC32_Calc_Byte(Byte _D, ulong _C)
		{
			Byte	i = 8;
			_C ^= (ulong)(_D & 0xFF);
			do
			{	
				if((_C & 0x00000001) != 0) 
				{
					_C = (_C >> 1) ^ CRC32_Pnom;
				}
				else
				{
					_C = _C >> 1;
				}
			}
			while(--i != 0);
			
			return _C;
		}
		/*======================================================================
		 * NAME    : CRC32_Chek
		 * PURPOSE : 
		 * INPUTS  : 
		 * RETURNS : 
		 *---------------------------------------------------------------------*/
		public static bool CRC32_Check(ulong _C)
		{
			if(_C != 0xDEBB20E3)
			{
				return false;
			}
			return true;
		}
	}
}
