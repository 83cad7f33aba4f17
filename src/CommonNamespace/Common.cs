/*
 * Static helpers that share no state: packing numbers into byte buffers, reversing byte order,
 * marshaling between byte arrays and structures, stepping indices around a range, reading embedded
 * text resources, and painting a soft shadow around a rectangle. The buffer helpers write at an
 * offset the caller gives and report how many bytes they wrote through a ref length, so a caller
 * can chain them to build one message.
 */
using System;
using System.Text;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;

using CommunicationsNamespace;
using ZendaVex;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace CommonNamespace
{
    internal class Common
    {
        public const int IDLE = 0;

        /// <summary>
        /// Reverses the bytes in place by swapping pairs from both ends toward the middle. For
        /// example, length 4 swaps 0↔3 and 1↔2. With an odd length the middle byte stays where it
        /// is.
        /// </summary>
        public static void ReverseBytes(byte[] buffer, int offset, int length)
        {
            for (int i = 0; i < length / 2; i++)
            {
                byte b = buffer[offset + length - i - 1];
                buffer[offset + length - i - 1] = buffer[offset + i];
                buffer[offset + i] = b;
            }
        }

        /// <summary>
        /// Reads a manifest resource of the executing assembly as text. If the resource is not
        /// found, the stream is null and the result is "". Any exception also gives "", and it is
        /// logged only when a logger is passed.
        /// </summary>
        public static string GetStringResource(string resource, ILogger logger)
        {
            string s = "";
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            s = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.AddMessage(ClassError.exception_error, 0, ex.Message);
                }
            }
            return s;
        }

        /// <summary>
        /// Steps forward around the inclusive range min..max. With min 0 and max 3, 1 becomes 2 and
        /// 3 wraps to 0. Any value at or above max goes to min.
        /// </summary>
        public static int GetNextIdx(int Idx, int min, int max)
        {
            if (Idx >= max)
            {
                Idx = min;
            }
            else
            {
                Idx++;
            }

            return Idx;
        }

        /// <summary>
        /// Mirror of GetNextIdx. With min 0 and max 3, 2 becomes 1 and 0 wraps to 3. Any value at
        /// or below min goes to max.
        /// </summary>
        public static int GetPrevIdx(int Idx, int min, int max)
        {
            if (Idx <= min)
            {
                Idx = max;
            }
            else
            {
                Idx--;
            }

            return Idx;
        }

        /// <summary>
        /// Copies Marshal.SizeOf(type) bytes starting at offset into unmanaged memory, then
        /// marshals them into a new instance of type. On success outlength is set to that size. On
        /// any failure, for example a buffer too short for the structure, it returns null with
        /// outlength 0, so callers must check one of them. The unmanaged block is freed on both
        /// paths.
        /// </summary>
        public static object ByteArrayToStructure(byte[] buffer, int offset, Type type, ref int outlength)
        {
            int len;
            IntPtr p = IntPtr.Zero;
            object obj = null;

            outlength = 0;
            try
            {
                len = System.Runtime.InteropServices.Marshal.SizeOf(type);
                p = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
                System.Runtime.InteropServices.Marshal.Copy(buffer, offset, p, len);
                obj = System.Runtime.InteropServices.Marshal.PtrToStructure(p, type);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
                outlength = len;
            }
            catch (Exception)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
            }

            return obj;
        }

        /// <summary>
        /// Inverse of ByteArrayToStructure. The buffer needs room for the structure's marshaled
        /// size at offset, and outlength stays 0 if anything throws. StructureToPtr is passed false
        /// because the block was just allocated and holds no earlier structure to release.
        /// </summary>
        public static void StructureToByteArray(object structure, byte[] buffer, int offset, ref int outlength)
        {
            int len;
            IntPtr p = IntPtr.Zero;

            outlength = 0;

            try
            {
                len = System.Runtime.InteropServices.Marshal.SizeOf(structure.GetType());
                p = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
                System.Runtime.InteropServices.Marshal.StructureToPtr(structure, p, false);
                System.Runtime.InteropServices.Marshal.Copy(p, buffer, offset, len);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
                outlength = len;
            }
            catch (Exception)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Writes the 2 bytes of val in BitConverter's byte order (the machine's own). It then adds
        /// to len rather than setting it, so len can total several fields. Offset is not advanced
        /// here; the caller picks each position.
        /// </summary>
        public static void UInt16ToBuffer(UInt16 val, byte[] buffer, int offset, ref int len)
        {
            byte[] buff = null;

            buff = BitConverter.GetBytes(val);
            Array.Copy(buff, 0, buffer, offset, buff.Length);
            len += buff.Length;
        }

        /// <summary>
        /// Same pattern as UInt16ToBuffer, writing 4 bytes.
        /// </summary>
        public static void UInt32ToBuffer(UInt32 val, byte[] buffer, int offset, ref int len)
        {
            byte[] buff = null;

            buff = BitConverter.GetBytes(val);
            Array.Copy(buff, 0, buffer, offset, buff.Length);
            len += buff.Length;
        }

        /// <summary>
        /// Same pattern, writing the 4 bytes of a float.
        /// </summary>
        public static void FloatToBuffer(float val, byte[] buffer, int offset, ref int len)
        {
            byte[] buff = null;

            buff = BitConverter.GetBytes(val);
            Array.Copy(buff, 0, buffer, offset, buff.Length);
            len += buff.Length;
        }

        /// <summary>
        /// Same pattern, writing the 8 bytes of a double.
        /// </summary>
        public static void DoubleToBuffer(double val, byte[] buffer, int offset, ref int len)
        {
            byte[] buff = null;

            buff = BitConverter.GetBytes(val);
            Array.Copy(buff, 0, buffer, offset, buff.Length);
            len += buff.Length;
        }

        /// <summary>
        /// Rounds an odd value away from zero to the next even: 5 gives 6, 4 stays 4. A negative
        /// odd value also moves away from zero, because C# % keeps the sign: -3 gives -4.
        /// </summary>
        public static int MakeEven(int x)
        {
            return (x + x % 2);
        }

        /// <summary>
        /// Compares length bytes starting at each offset. If either range runs past its array, the
        /// exception is caught and the result is false rather than a throw. A length of 0 or less
        /// gives true.
        /// </summary>
        public static bool IsArrayEquals(byte[] a1, int offset1, byte[] a2, int offset2, int length)
        {
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (a1[offset1 + i] != a2[offset2 + i])
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Paints a radial gradient, fully maxOpacity at the center and transparent at the rim,
        /// into a bitmap 2*depth square. It fills rc solid and then draws slices of that bitmap
        /// around it. Corners use one quarter of the bitmap each. Each side stretches a single
        /// middle row or column of the bitmap along its length, so the shadow fades out over depth
        /// pixels on every side. Example with depth 10: the bitmap is 20x20, and the top-left
        /// corner draws source (0,0,10,10) at (rc.Left-10, rc.Top-10).
        /// </summary>
        public static void RectangleDropShadow(Graphics tg, Rectangle rc, Color shadowColor, int depth, int maxOpacity)
        {
            Color centerColor = Color.FromArgb(maxOpacity, shadowColor);
            Color surroundColor = Color.FromArgb(0, shadowColor);

            GraphicsPath gp = new GraphicsPath();
            gp.AddEllipse(0, 0, 2 * depth, 2 * depth);

            PathGradientBrush pgb = new PathGradientBrush(gp);

            pgb.CenterColor = centerColor;
            pgb.SurroundColors = new Color[] { surroundColor };

            Bitmap bmap = new Bitmap(2 * depth, 2 * depth);
            Graphics gfx = Graphics.FromImage(bmap);

            gfx.FillEllipse(pgb, 0, 0, 2 * depth, 2 * depth);
            gfx.Dispose();
            pgb.Dispose();
            gp.Dispose();

            // The solid fill uses the same alpha as the gradient center, so the interior meets the
            // inner edge of the slices without a visible seam.
            SolidBrush brush = new SolidBrush(Color.FromArgb(maxOpacity, shadowColor));
            tg.FillRectangle(brush, rc.Left, rc.Top, rc.Width, rc.Height);
            brush.Dispose();

            //draw image for all sides
            //left top
            tg.DrawImage(bmap,
                new Rectangle(rc.Left - depth, rc.Top - depth, depth, depth),
                0, 0, depth, depth,
                GraphicsUnit.Pixel);
            //top
            tg.DrawImage(bmap,
                new Rectangle(rc.Left, rc.Top - depth, rc.Width, depth),
                depth, 0, 1, depth,
                GraphicsUnit.Pixel);
            //right top
            tg.DrawImage(bmap,
                new Rectangle(rc.Right, rc.Top - depth, depth, depth),
                depth, 0, depth, depth,
                GraphicsUnit.Pixel);
            //right
            tg.DrawImage(bmap,
                new Rectangle(rc.Right, rc.Top, depth, rc.Height),
                depth, depth, depth, 1,
                GraphicsUnit.Pixel);
            //right bottom
            tg.DrawImage(bmap,
                new Rectangle(rc.Right, rc.Bottom, depth, depth),
                depth, depth, depth, depth,
                GraphicsUnit.Pixel);
            //bottom
            tg.DrawImage(bmap,
                new Rectangle(rc.Left, rc.Bottom, rc.Width, depth),
                depth, depth, 1, depth,
                GraphicsUnit.Pixel);
            //left bottom
            tg.DrawImage(bmap,
                new Rectangle(rc.Left - depth, rc.Bottom, depth, depth),
                0, depth, depth, depth,
                GraphicsUnit.Pixel);
            //left
            tg.DrawImage(bmap,
                new Rectangle(rc.Left - depth, rc.Top, depth, rc.Height),
                0, depth, depth, 1,
                GraphicsUnit.Pixel);
            bmap.Dispose();
        }

        /// <summary>
        /// Replaces NaN in boxed float or double elements, in place, with -1e6 of the same type.
        /// Nulls and elements of any other type are left unchanged, and a null array does nothing.
        /// </summary>
        public static void ReplaceNanInObjectArray(object[] array)
        {
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                    {
                        if (array[i].GetType() == typeof(float))
                        {
                            if (float.IsNaN((float)array[i]))
                            {
                                array[i] = -1e+06f;
                            }
                        }
                        else if (array[i].GetType() == typeof(double))
                        {
                            if (double.IsNaN((double)array[i]))
                            {
                                array[i] = -1e+06;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pads the serial to at least 8 digits and inserts a hyphen after the first two. For
        /// example, 1234567 becomes "01234567" and then "01-234567". A serial longer than 8 digits
        /// keeps all its digits, with the hyphen still after the second.
        /// </summary>
        public static string MakeStrSerial(uint serial)
        {
            string serialStr = string.Format("{0}", serial.ToString("D8"));
            serialStr = serialStr.Insert(2, "-");
            return serialStr;
        }
    }
}
