/*
 * Declares the shapes the program passes around by pointer. Empty handle structs exist only to
 * give each kind of handle its own pointer type. Other structs lay out Win32, DirectInput and PNG
 * records field by field. There is also a window-procedure delegate, and fixed-size byte blobs
 * stand for the program's own objects. Structs use sequential layout by default, so each field
 * sits at the offset its declaration order gives, and a blob's sizeof is what callers allocate for
 * it.
 */
using System.Runtime.InteropServices;

// Win32 handles are opaque, as DECLARE_HANDLE makes them.
internal struct HDC__ { public int unused; }
internal struct HFONT__ { public int unused; }
internal struct HWND__ { public int unused; }
internal struct HINSTANCE__ { public int unused; }
internal struct HICON__ { public int unused; }
internal struct HMENU__ { public int unused; }
internal struct HGLRC__ { public int unused; }
internal struct _iobuf { }
internal struct IUnknown { }
internal struct _devicemodeA { }

/// <summary>
/// The texture manager begins with one of these; the tests read Width there and find 16 for the
/// placeholder image.
/// </summary>
internal struct pngInfo
{
    public uint Width, Height, Depth, Alpha;
}

/// <summary>
/// A four-byte field, two two-byte fields and eight bytes make 16 bytes, the same layout as
/// System.Guid, so the tests cast Guid pointers to this type.
/// </summary>
internal unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2, Data3;
    public fixed byte Data4[8];
}

internal struct tagRECT
{
    public int left, top, right, bottom;
}

internal struct tagPIXELFORMATDESCRIPTOR
{
    public ushort nSize, nVersion;
    public uint dwFlags;
    public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift;
    public byte cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits;
    public byte cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
    public uint dwLayerMask, dwVisibleMask, dwDamageMask;
}

internal unsafe struct tagWNDCLASSA
{
    public uint style;
    public void* lpfnWndProc;
    public int cbClsExtra, cbWndExtra;
    public HINSTANCE__* hInstance;
    public HICON__* hIcon, hCursor;
    public void* hbrBackground;
    public sbyte* lpszMenuName, lpszClassName;
}

/// <summary>
/// wParam and lParam are 32-bit, as DefWindowProcA's signature has them.
/// </summary>
internal unsafe struct tagMSG
{
    public HWND__* hwnd;
    public uint message, wParam;
    public int lParam;
    public uint time;
    public int ptX, ptY;
}

/// <summary>
/// DirectInput's data format: only the size of the device state is read by the devices here.
/// </summary>
internal unsafe struct _DIDATAFORMAT
{
    public uint dwSize, dwObjSize, dwFlags, dwDataSize, dwNumObjs;
    public void* rgodf;
}

internal unsafe delegate int WNDPROC(HWND__* hWnd, uint uMsg, uint wParam, int lParam);

// The program's objects are raw memory read at byte offsets; these fix their sizes.
[StructLayout(LayoutKind.Sequential, Size = 29120)] internal struct CMain { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CFontsMgr { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CHud { }
[StructLayout(LayoutKind.Sequential, Size = 416)] internal struct CTextureMgr { }
/// <summary>
/// Size 1 is the least a struct can have, so allocating one of these through sizeof gives a single
/// byte.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CCameraMgr { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CObjectsMgr { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CKatamariMgr { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CMusic { }
/// <summary>
/// Key states start at byte 4, one byte per key code, with 0x80 meaning down, as the tests set
/// them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 272)] internal struct CKeyboard { }
/// <summary>
/// The cursor's x and y are floats at bytes 0 and 4, and the left button's state byte is at 36.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CMouse { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CGamepad { }
[StructLayout(LayoutKind.Sequential, Size = 72)] internal struct CInputSystem { }
