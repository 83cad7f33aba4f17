using System;
using System.IO.Ports;
using System.Collections; // BitArray

namespace ProtocolNamespace
{
     /// <summary>
     /// Fixed transmit and receive buffers of _maxBuffSize bytes each. The arrays are never
     /// resized, so lengths must stay within 2048.
     /// </summary>
     class Buffers
    {
        
        public const int _maxBuffSize = 2048;

        // буферы
        public Byte[] _wBuffer = new Byte[_maxBuffSize];
        public Byte[] _rBuffer = new Byte[_maxBuffSize];

        public int _wLength;
        public int _rLength;    // текущая длина принятых данных

        /// <summary>
        /// Очистить данные в буфере передачи
        /// </summary>
        public void ClearTx()
        {
            // Zeroes the whole array, not only the first _wLength bytes.
            for (int i = 0; i < _wBuffer.Length; i++)
                _wBuffer[i] = 0;

            _wLength = 0;
        }

        /// <summary>
        /// Очистить данные в буфере приёма
        /// </summary>
        public void ClearRx()
        {
            for (int i = 0; i < _rBuffer.Length; i++)
                _rBuffer[i] = 0;

            _rLength = 0;
        }

        /// <summary>
        /// Очистить данные в обоих буферах
        /// </summary>
        public void Clear()
        {
            ClearTx();
            ClearRx();
        }

    }
}
