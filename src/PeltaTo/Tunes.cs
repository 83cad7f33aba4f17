/*
 * Groups the device settings into a common block, two DIInput, two IInput, one IOutput and one
 * DOutput, and serialises them back to back in that order. The expected total length depends on
 * the firmware version: below DeviceVersion.VERSION_0x0201 the DOutput part uses Size_less0201,
 * otherwise Size_more0201. Only DOutput receives the version, so it is the one part whose layout
 * varies. Clear and CopyFrom visit the parts in the same order as serialisation.
 */
using System;
using CommonNamespace;
using CommunicationsNamespace;

namespace PeltaTo

{
    class Tunes
    {

        public Tunes()
        {
            _common =   new CommonTunes();

            // The array lengths fix the layout: the size properties and all loops follow them.
            _diinputs = new DIInput[2];
            for (int i = 0; i < _diinputs.Length; i++)
                _diinputs[i] = new DIInput();

            _iinputs = new IInput[2];
            for (int i = 0; i < _iinputs.Length; i++)
                _iinputs[i] = new IInput();

            _iouputs = new IOutput[1];
            for (int i = 0; i < _iouputs.Length; i++)
                _iouputs[i] = new IOutput();

            _doutputs = new DOutput[1];
            for (int i = 0; i < _doutputs.Length; i++)
                _doutputs[i] = new DOutput();

 
            Clear();
        }

        /// <summary>
        /// Each group size is taken from element 0 times the array length, so every element of an
        /// array must have the same size and no array may be empty.
        /// </summary>
        public int Size_less0201 
        { 
            get 
            { 
                return _common.Size +
                    _diinputs[0].Size * _diinputs.Length +
                    _iinputs[0].Size * _iinputs.Length +
                    _iouputs[0].Size * _iouputs.Length +
                    _doutputs[0].Size_less0201 * _doutputs.Length;
                    
            }
        }

        public int Size_more0201
        {
            get
            {
                return _common.Size +
                    _diinputs[0].Size * _diinputs.Length +
                    _iinputs[0].Size * _iinputs.Length +
                    _iouputs[0].Size * _iouputs.Length +
                    _doutputs[0].Size_more0201 * _doutputs.Length;
            }
        }

        public void Clear() 
        {
            _common.Clear();

            for (int i = 0; i < _diinputs.Length; i++)
                _diinputs[i].Clear();
            for (int i = 0; i < _iinputs.Length; i++)
                _iinputs[i].Clear();
            for (int i = 0; i < _iouputs.Length; i++)
                _iouputs[i].Clear();
            for (int i = 0; i < _doutputs.Length; i++)
                _doutputs[i].Clear();
        }

        public int FromBuffer(byte[] buffer, int offset, ILogger logger, UInt16 software)
        {
            int result = 0;
            // The version decides which total the length check compares against; it does not
            // change how many bytes are read, since each part returns its own count.
            int resultmust = software < DeviceVersion.VERSION_0x0201?Size_less0201:Size_more0201;
            
            try
            {
                result += _common.FromBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _diinputs.Length; i++)
                    result += _diinputs[i].FromBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _iinputs.Length; i++)
                    result += _iinputs[i].FromBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _iouputs.Length; i++)
                    result += _iouputs[i].FromBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _doutputs.Length; i++)
                    result += _doutputs[i].FromBuffer(buffer, offset + result, logger, software);

                // A mismatch is only logged; result still gives the bytes actually consumed so a
                // caller can advance past this block.
                if (result != resultmust)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return result;
        }

        public int ToBuffer(byte[] buffer, int offset, ILogger logger, UInt16 software)
        {

            int result = 0;
            // Uses the same version rule as FromBuffer, so a block written for a given version
            // reads back at the same length.
            int resultmust = software < DeviceVersion.VERSION_0x0201 ? Size_less0201 : Size_more0201;
            try
            {
                result += _common.ToBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _diinputs.Length; i++)
                    result += _diinputs[i].ToBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _iinputs.Length; i++)
                    result += _iinputs[i].ToBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _iouputs.Length; i++)
                    result += _iouputs[i].ToBuffer(buffer, offset + result, logger);

                for (int i = 0; i < _doutputs.Length; i++)
                    result += _doutputs[i].ToBuffer(buffer, offset + result, logger, software);

                if (result != resultmust)
                    logger.AddMessage(ClassError.exception_error, 0, GetType().ToString() + " unexpected length");
            }
            catch (Exception ex)
            {
                logger.AddMessage(ClassError.exception_error, 0, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Loops over this object's array lengths, so src must have at least as many elements in
        /// each array; values are copied into existing objects rather than replacing references.
        /// </summary>
        public  void CopyFrom(Tunes src)
        {           
            _common.CopyFrom(src._common);

            for (int i = 0; i < _diinputs.Length; i++)
                _diinputs[i].CopyFrom(src._diinputs[i]);
            for (int i = 0; i < _iinputs.Length; i++)
                _iinputs[i].CopyFrom(src._iinputs[i]);
            for (int i = 0; i < _iouputs.Length; i++)
                _iouputs[i].CopyFrom(src._iouputs[i]);
            for (int i = 0; i < _doutputs.Length; i++)
                _doutputs[i].CopyFrom(src._doutputs[i]);
        }

        public CommonTunes _common;
        public DIInput[] _diinputs;
        public IInput[] _iinputs;
        public IOutput[] _iouputs;
        /// <summary>
        /// Public fields let callers edit individual parts directly between FromBuffer and
        /// ToBuffer.
        /// </summary>
        public DOutput[] _doutputs;
    }
}
