/*
 * Holds a 26-byte device version record and converts it to and from a byte buffer at a given
 * offset. Errors are logged through an ILogger, and these methods do not throw. FromBuffer and
 * ToBuffer walk the same twelve fields in the same order, so a record written by one reads back
 * with the other. Clear and CopyFrom touch only those wire fields. The derived TypeIOut,
 * IOutPresents and DOutPresents are filled only by CheckTypeDIOut, which needs the fields loaded
 * first. Two static helpers read single capability bits out of _Model.
 */
namespace PeltaTo
{
    using System;
    using CommonNamespace;
    using CommunicationsNamespace;
    using System.Runtime.InteropServices;
    
    internal class DeviceVersion
    {
        
        /// <summary>
        /// CheckTypeDIOut compares _Software against this value (513 is 0x0201); only versions at
        /// or above it can report a discrete output.
        /// </summary>
        public const ushort VERSION_0x0201 = 513;
        
        /// <summary>
        /// Set only by CheckTypeDIOut; Clear does not reset it and CopyFrom does not copy it.
        /// </summary>
        public DeviceVersion.tIOutType TypeIOut;
        
        public bool IOutPresents;

        public bool DOutPresents;
        
        public enum tDevices
        {
            
            R7 = 5889,
            
            TV7 = 5890,
            
            RTP = 5891,
            
            HYDROTERM = 5892,
            
            IKARUSPLUS = 5893,
            
            SIZE_DEVICE_TYPES = 5894,
        }
        
        public enum tIOutType
        {
            
            _None_IOut,
            
            _4_20mA_IOut,
            
            _0_20mA_IOut,
            
            _Universal_IOut,
            
            /// <summary>
            /// Has the value 4, one past the last real output type.
            /// </summary>
            Size_IOut,
        }
        
        public enum tServiceFields
        {
            
            Fuz,
            
            Size,
        }
        
        /// <summary>
        /// The twelve fields from here on form the wire record, in buffer order.
        /// </summary>
        public ushort _DeviceType;
        
        public ushort _HardwareVersion;
        
        public ushort _SoftwareVersion;
        
        public ushort _CrcPoMean;
        
        public ushort _CrcPoNoMean;
        
        public ushort _CrcTunes;
        
        public ushort _CrcKalibr;
        
        public ushort _Model;
        
        public uint _SerialNumVar;
        
        public ushort _Software;
        
        public ushort _ServiceFields;
        
        public ushort _IOUTFields;
        
        public DeviceVersion()
        {
            this.Clear();
        }
        
        /// <summary>
        /// Eight ushorts (16 bytes), one uint (4) and three ushorts (6) make 26. FromBuffer and
        /// ToBuffer log a message when the bytes they walk differ from this.
        /// </summary>
        public int Size
        {
            get
            {
                return 26;
            }
        }
        
        public void Clear()
        {
            this._DeviceType = 0;
            this._HardwareVersion = 0;
            this._SoftwareVersion = 0;
            this._CrcPoMean = 0;
            this._CrcPoNoMean = 0;
            this._CrcTunes = 0;
            this._CrcKalibr = 0;
            this._Model = 0;
            this._SerialNumVar = 0;
            this._Software = 0;
            this._ServiceFields = 0;
            this._IOUTFields = 0;
        }
        
        /// <summary>
        /// Reads each field in the machine's byte order and returns c, the number of bytes
        /// consumed. If the buffer runs short, BitConverter throws, the message is logged, and the
        /// count read so far is returned. For example, with 10 bytes past offset, five ushorts are
        /// read, the sixth throws, 10 is returned, and the later fields keep their old values.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                this._DeviceType = BitConverter.ToUInt16(buffer, (offset + c));
                // Marshal.SizeOf gives 2 for a ushort and 4 for a uint, so c advances by each
                // field's width.
                c = (c + Marshal.SizeOf(this._DeviceType));
                this._HardwareVersion = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._HardwareVersion));
                this._SoftwareVersion = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._SoftwareVersion));
                this._CrcPoMean = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._CrcPoMean));
                this._CrcPoNoMean = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._CrcPoNoMean));
                this._CrcTunes = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._CrcTunes));
                this._CrcKalibr = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._CrcKalibr));
                this._Model = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._Model));
                this._SerialNumVar = BitConverter.ToUInt32(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._SerialNumVar));
                this._Software = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._Software));
                this._ServiceFields = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._ServiceFields));
                this._IOUTFields = BitConverter.ToUInt16(buffer, (offset + c));
                c = (c + Marshal.SizeOf(this._IOUTFields));
                if ((c != this.Size))
                {
                    logger.AddMessage(ClassError.exception_error, 0, (this.GetType().ToString() + " unexpected length"));
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return c;
        }
        
        /// <summary>
        /// Writes in the same field order as FromBuffer. Each helper gets offset + c and c by
        /// reference, and the final c is checked against Size. On an exception the message is
        /// logged and the current c is returned.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset, ILogger logger)
        {
            int c = 0;
            try
            {
                Common.UInt16ToBuffer(this._DeviceType, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._HardwareVersion, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._SoftwareVersion, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._CrcPoMean, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._CrcPoNoMean, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._CrcTunes, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._CrcKalibr, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._Model, buffer, (offset + c), ref c);
                Common.UInt32ToBuffer(this._SerialNumVar, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._Software, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._ServiceFields, buffer, (offset + c), ref c);
                Common.UInt16ToBuffer(this._IOUTFields, buffer, (offset + c), ref c);
                if ((c != this.Size))
                {
                    logger.AddMessage(ClassError.exception_error, 0, (this.GetType().ToString() + " unexpected length"));
                }
            }
            catch (Exception e)
            {
                logger.AddMessage(ClassError.exception_error, 0, e.Message);
            }
            return c;
        }
        
        /// <summary>
        /// Copies only the wire fields; the derived output type and presence flags are left as they
        /// were.
        /// </summary>
        public void CopyFrom(DeviceVersion src)
        {
            this._DeviceType = src._DeviceType;
            this._HardwareVersion = src._HardwareVersion;
            this._SoftwareVersion = src._SoftwareVersion;
            this._CrcPoMean = src._CrcPoMean;
            this._CrcPoNoMean = src._CrcPoNoMean;
            this._CrcTunes = src._CrcTunes;
            this._CrcKalibr = src._CrcKalibr;
            this._Model = src._Model;
            this._SerialNumVar = src._SerialNumVar;
            this._Software = src._Software;
            this._ServiceFields = src._ServiceFields;
            this._IOUTFields = src._IOUTFields;
        }
        
        /// <summary>
        /// Returns bit 0 of _Model as 0 or 1. With _Model = 2 this gives 0, while
        /// DoesItHave_Archive gives 1.
        /// </summary>
        public static int DoesItHave_IOut(DeviceVersion version)
        {
            return ((version._Model >> 0) & 1);
        }
        
        /// <summary>
        /// Returns bit 1 of _Model; _Model = 3 makes both this and DoesItHave_IOut return 1.
        /// </summary>
        public static int DoesItHave_Archive(DeviceVersion version)
        {
            return ((version._Model >> 1) & 1);
        }
        
        /// <summary>
        /// All three results are reset first, so a _Software at or below 0x0101 reports no outputs
        /// at all.
        /// </summary>
        public void CheckTypeDIOut()
        {
            this.IOutPresents = false;
            this.DOutPresents = false;
            this.TypeIOut = tIOutType._None_IOut;
            
            if (this._Software > 0x0101)
            {
                if (this._Software == 0x0102)
                {
                    this.TypeIOut = tIOutType._4_20mA_IOut;
                    this.IOutPresents = true;
                }
                else if (this._Software == 0x010A)
                {
                    this.TypeIOut = tIOutType._0_20mA_IOut;
                    this.IOutPresents = true;
                }
                else
                {
                    // Any other version above 0x0101 is typed universal, but the output counts as
                    // present only when _IOUTFields is 2 or 3. With _IOUTFields = 1, TypeIOut is
                    // universal while IOutPresents stays false.
                    this.TypeIOut = tIOutType._Universal_IOut;
                    if ((this._IOUTFields == 2 || this._IOUTFields == 3))
                    {
                        this.IOutPresents = true;
                    }
                }
            }
            
            // A discrete output is reported only when no current output was found. For _Software =
            // 0x0201, _IOUTFields = 1 gives DOutPresents true and _IOUTFields = 2 gives false.
            // 0x0102 and 0x010A fall below this bound, so their DOutPresents stays false.
            if (this._Software >= VERSION_0x0201)
            {
                this.DOutPresents = !this.IOutPresents;
            }
        }
    }
}
