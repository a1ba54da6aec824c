/*
 * Declares value types whose field layout mirrors Win32 native structures, so they can be
 * marshaled across P/Invoke calls: a point, a size, a per-pixel colour, an alpha-blend descriptor
 * and the block carried by a copy-data window message. Field order is significant because
 * sequential layout places fields in memory exactly as declared.
 */
using System.Runtime.InteropServices;

namespace Win32PInvoke
{
    public struct Win32
    {
        #region Point, Size and structure

        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        public struct Size
        {
            public int cx;
            public int cy;
            public Size(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
        }

        #endregion

        #region ARGB

        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct ARGB
        {
            /// <summary>
            /// With Pack = 1 the four bytes sit in Blue, Green, Red, Alpha order, matching a
            /// little-endian 32-bit BGRA pixel value.
            /// </summary>
            public byte Blue;
            public byte Green;
            public byte Red;
            public byte Alpha;
        }

        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }
        #endregion

        /// <summary>
        /// dwData and lpData are pointer-sized, laid out as the native structure in 32 and 64-bit
        /// processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public System.IntPtr dwData;		// function identifier
            /// <summary>
            /// Must equal the number of bytes at lpData, since the receiver reads exactly that
            /// many.
            /// </summary>
            public int cpData;	    // byte size of array lpData
            public System.IntPtr lpData;      // address of array containing data
        }


    }

}
