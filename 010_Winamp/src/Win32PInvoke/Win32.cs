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

        /// <summary>
        /// Pack = 1 with byte fields keeps a 4-byte layout, in memory order B, G, R, A.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct ARGB
        {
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
        /// Fields are 32-bit ints, so lpData holds a pointer only where pointers are 32 bits wide.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct COPYDATASTRUCT
        {
            public int dwData;		// function identifier
            public int cpData;	    // byte size of array lpData
            public int lpData;      // address of array containing data
        }


    }

}
