/*
 * Runs a small OpenGL game shell on Windows: Main builds a CMain, opens a window with a GL
 * context, creates the fonts, texture, input and other managers, runs the message loop, and then
 * tears down the managers and the window. Objects are raw zeroed blocks from @new, and their
 * fields are read and written at fixed byte offsets, so each offset must agree across every method
 * that touches it. The managers live in static pointers shared by all routines, and the
 * CInputSystem routines read device state through the Keyboard and Mouse globals. Each loop pass
 * handles one window message or, while the window is active, polls DirectInput, moves the cursor,
 * draws the title or play screen chosen by the state at offset 28060, swaps buffers and updates
 * the frame counter. WndProc updates the key table and active flag that MainLoop reads, and redoes
 * the GL projection on resize.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module
{
    /// <summary>
    /// The imports below share three attributes: PreserveSig hands back the raw native return
    /// value, so callers must check failure codes such as negative HRESULTs or zero handles
    /// themselves, and SuppressUnmanagedCodeSecurity skips the security stack walk on each call.
    /// </summary>
    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglUseFontBitmapsA(HDC__* p0, uint p1, uint p2, uint p3);

    [DllImport("GDI32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* SelectObject(HDC__* p0, void* p1);

    [DllImport("GDI32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HFONT__* CreateFontA(int p0, int p1, int p2, int p3, int p4, uint p5, uint p6, uint p7, uint p8, uint p9, uint p10, uint p11, uint p12, sbyte* p13);

    /// <summary>
    /// The C runtime imports use Cdecl while the Win32, GL and GLU ones use Winapi; on x86 a wrong
    /// convention would unbalance the stack.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int stricmp(sbyte* p0, sbyte* p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint glGenLists(int p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDeleteLists(uint p0, int p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopAttrib();

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glCallLists(int p0, uint p1, void* p2);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glListBase(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushAttrib(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glOrtho(double p0, double p1, double p2, double p3, double p4, double p5);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glLoadIdentity();

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glMatrixMode(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDisable(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnd();

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glVertex2f(float p0, float p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTexCoord2f(float p0, float p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBegin(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBindTexture(uint p0, uint p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glEnable(uint p0);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* _gcvt(double p0, int p1, sbyte* p2);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glRasterPos2f(float p0, float p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor3f(float p0, float p1, float p2);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glColor4f(float p0, float p1, float p2, float p3);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glAlphaFunc(uint p0, float p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glBlendFunc(uint p0, uint p1);

    /// <summary>
    /// itoa writes the digits into the buffer it is given and returns that same buffer, so the
    /// pointer DrawPlayScreen keeps stays valid because FpsText is never freed.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* itoa(int p0, sbyte* p1, int p2);

    [SpecialName]
    public static unsafe CKatamariMgr* InitKatamariMgr(CKatamariMgr* @this)
    {
        return @this;
    }

    public static unsafe void DestroyKatamariMgr(CKatamariMgr* @this)
    {
    }

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void kz(CKatamariMgr* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void la(CKatamariMgr* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lb(CKatamariMgr* p0, int p1, float p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lc(CKatamariMgr* p0, int p1, float p2, float p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ld(CKatamariMgr* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void le(CKatamariMgr* p0);

    [SpecialName]
    public static unsafe CMusic* InitMusic(CMusic* @this)
    {
        return @this;
    }

    public static unsafe void DestroyMusic(CMusic* @this)
    {
    }

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lh(CMusic* p0, int p1, sbyte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void li(CMusic* p0, int p1, sbyte* p2, bool p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lj(CMusic* p0, int p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lk(CMusic* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ll(CMusic* p0, int p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lm(CMusic* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ln(CMusic* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lo(CMusic* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lp(CMusic* p0, int p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void lq(CMusic* p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glVertex3f(float p0, float p1, float p2);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glTranslatef(float p0, float p1, float p2);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("glpng.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint pngBind(sbyte* p0, int p1, int p2, pngInfo* p3, int p4, int p5, int p6);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glGenTextures(int p0, uint* p1);

    /// <summary>
    /// Used by IsEqualGUID and GuidEquals to compare the 16 bytes of two GUIDs.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int memcmp(void* p0, void* p1, uint p2);

    /// <summary>
    /// Objects are handed out zeroed, so the fields a constructor leaves alone start at 0.
    /// </summary>
    public static unsafe void* @new(uint size)
    {
        // Marshal.AllocHGlobal throws OutOfMemoryException instead of returning null, so callers
        // never get a null block from here; the size is cast to int, so it must stay below
        // int.MaxValue.
        byte* block = (byte*)Marshal.AllocHGlobal((int)size);
        // Zeroing every byte lets InitMain, InitHud and the others set only the fields that differ
        // from 0, and lets KillGLWindow and DeleteManagers treat a null field as a part that was
        // never made.
        for (uint i = 0; i < size; i++)
        {
            block[i] = 0;
        }
        return block;
    }

    [DllImport("DINPUT8.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DirectInput8Create(HINSTANCE__* p0, uint p1, _GUID* p2, void** p3, IUnknown* p4);

    public static unsafe void delete(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void PostQuitMessage(int p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void glLightfv(uint p0, uint p1, float* p2);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glHint(uint p0, uint p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glDepthFunc(uint p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glClearDepth(double p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glClearColor(float p0, float p1, float p2, float p3);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glShadeModel(uint p0);

    [DllImport("glu32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void gluPerspective(double p0, double p1, double p2, double p3);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glViewport(int p0, int p1, int p2, int p3);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int UnregisterClassA(sbyte* p0, HINSTANCE__* p1);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DestroyWindow(HWND__* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseDC(HWND__* p0, HDC__* p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglDeleteContext(HGLRC__* p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int wglMakeCurrent(HDC__* p0, HGLRC__* p1);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ShowCursor(int p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ChangeDisplaySettingsA(_devicemodeA* p0, uint p1);

    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTickCount();

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DefWindowProcA(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glRotatef(float p0, float p1, float p2, float p3);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPopMatrix();

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glPushMatrix();

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glLineWidth(float p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HWND__* SetFocus(HWND__* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetForegroundWindow(HWND__* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ShowWindow(HWND__* p0, int p1);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HGLRC__* wglCreateContext(HDC__* p0);

    [DllImport("GDI32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetPixelFormat(HDC__* p0, int p1, tagPIXELFORMATDESCRIPTOR* p2);

    [DllImport("GDI32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ChoosePixelFormat(HDC__* p0, tagPIXELFORMATDESCRIPTOR* p1);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HDC__* GetDC(HWND__* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HWND__* CreateWindowExA(uint p0, sbyte* p1, sbyte* p2, uint p3, int p4, int p5, int p6, int p7, HWND__* p8, HMENU__* p9, HINSTANCE__* p10, void* p11);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AdjustWindowRectEx(tagRECT* p0, uint p1, int p2, uint p3);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort RegisterClassA(tagWNDCLASSA* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HICON__* LoadCursorA(HINSTANCE__* p0, sbyte* p1);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HICON__* LoadIconA(HINSTANCE__* p0, sbyte* p1);

    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HINSTANCE__* GetModuleHandleA(sbyte* p0);

    [DllImport("opengl32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void glClear(uint p0);

    [DllImport("GDI32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SwapBuffers(HDC__* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DispatchMessageA(tagMSG* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TranslateMessage(tagMSG* p0);

    [DllImport("USER32.dll", CallingConvention = CallingConvention.Winapi)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int PeekMessageA(tagMSG* p0, HWND__* p1, uint p2, uint p3, uint p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void lr();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _WinMainCRTStartup();

    /// <summary>
    /// These pointers are shared by every routine and stay null until Main and CreateManagers fill
    /// them; WndProc reaches the main object only through App.
    /// </summary>
    public static unsafe CMain* App;
    public static unsafe CFontsMgr* FontsMgr;
    public static unsafe CTextureMgr* TextureMgr;
    public static unsafe CInputSystem* Input;
    public static unsafe CKeyboard* Keyboard;
    public static unsafe CMouse* Mouse;
    public static unsafe CCameraMgr* CameraMgr;
    public static unsafe CHud* Hud;
    public static unsafe CKatamariMgr* KatamariMgr;
    public static unsafe CObjectsMgr* ObjectsMgr;
    public static unsafe CMusic* Music;
    public static unsafe CGamepad* Gamepad;

    // Kept alive for as long as the window class holds its function pointer.
    private static readonly unsafe WNDPROC WndProcDelegate = WndProc;
    /// <summary>
    /// ANSI copies for the A-suffixed Win32 calls, made once and held for the whole run, so
    /// RegisterClassA and UnregisterClassA see the same class name.
    /// </summary>
    private static readonly unsafe sbyte* WindowClassName = (sbyte*)Marshal.StringToHGlobalAnsi("OpenGL");
    private static readonly unsafe sbyte* WindowTitle = (sbyte*)Marshal.StringToHGlobalAnsi("Game");
    private static readonly unsafe sbyte* ErrorCaption = (sbyte*)Marshal.StringToHGlobalAnsi("Error");
    private static readonly unsafe sbyte* FontFace = (sbyte*)Marshal.StringToHGlobalAnsi("Arial");
    private static readonly unsafe sbyte* IconFile = (sbyte*)Marshal.StringToHGlobalAnsi("data/icon.png");
    private static readonly unsafe sbyte* ReadBinaryMode = (sbyte*)Marshal.StringToHGlobalAnsi("rb");
    private static readonly unsafe sbyte* TextureErrorCaption = (sbyte*)Marshal.StringToHGlobalAnsi("Texture file could not be opened");
    private static readonly unsafe sbyte* TitleText = (sbyte*)Marshal.StringToHGlobalAnsi("Click to start");
    // Room for any int written by itoa in base 10, sign and terminator included.
    private static readonly unsafe sbyte* FpsText = (sbyte*)Marshal.AllocHGlobal(12);

    /// <summary>
    /// Returns the WM_QUIT code, or 0 after Escape or a failed start; every path goes through the
    /// same teardown.
    /// </summary>
    public static unsafe int Main()
    {
        // App must be set before CreateGLWindow, because messages such as WM_ACTIVATE reach
        // WndProc while the window is still being created and shown, and WndProc writes through
        // App.
        App = InitMain((CMain*)@new((uint)sizeof(CMain)));
        int result = 0;
        // && short-circuits, so the managers are created only once a GL context is current, which
        // glGenLists in BuildFont and pngBind in LoadTexture need.
        if (CreateGLWindow(App, 640, 480) && CreateManagers(App))
        {
            result = MainLoop(App);
        }
        // Teardown runs after a failed start too; the steps skip null pointers, so half-built
        // state is released and parts that were never made are skipped.
        DeleteManagers(App);
        KillGLWindow(App);
        // App is released last because KillGLWindow still reads its handles.
        delete(App);
        return result;
    }

    /// <summary>
    /// Keeps the key table and the active flag, resizes the GL scene and turns a close into the
    /// quit message; the rest goes to DefWindowProcA.
    /// </summary>
    public static unsafe int WndProc(HWND__* hWnd, uint uMsg, uint wParam, int lParam)
    {
        switch (uMsg)
        {
            // WM_ACTIVATE: the high word of wParam is set while the window is minimised.
            case 6u:
                // Example: wParam 0x00010001 has high word 1, so the window counts as inactive and
                // MainLoop stops drawing; wParam 0x00000001 has high word 0 and sets active to 1.
                SetActive(App, (wParam >> 16) == 0u ? 1 : 0);
                return 0;
            // WM_CLOSE
            case 16u:
                // PostQuitMessage queues WM_QUIT, which MainLoop turns into its return value 0;
                // returning here keeps DefWindowProcA from destroying the window at this point,
                // which leaves that to KillGLWindow.
                PostQuitMessage(0);
                return 0;
            // WM_KEYDOWN and WM_KEYUP: wParam is the virtual key code.
            case 256u:
                // Codes index the int table at offset 28092 of CMain; MainLoop reads code 27 from
                // it for Escape, separately from the DirectInput keyboard buffer.
                SetKey(App, wParam, 1);
                return 0;
            case 257u:
                SetKey(App, wParam, 0);
                return 0;
            // WM_SIZE: the width and height are the low and high words of lParam.
            case 5u:
                // Example: lParam 0x01E00280 gives width 0x280 = 640 and height 0x1E0 = 480.
                ResizeGLScene(App, lParam & 0xFFFF, (lParam >> 16) & 0xFFFF);
                return 0;
        }
        return DefWindowProcA(hWnd, uMsg, wParam, lParam);
    }

    /// <summary>
    /// Reports a start step that failed; the start then stops and tears down what it made.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool StartFailed(string step)
    {
        // The ANSI copy is freed as soon as MessageBoxA returns, since the modal box no longer
        // reads the text after that.
        IntPtr text = Marshal.StringToHGlobalAnsi(step);
        // 16 is MB_ICONERROR; the null owner leaves the box unowned, so it can show whether or not
        // the window exists.
        MessageBoxA(null, (sbyte*)text, ErrorCaption, 16u);
        Marshal.FreeHGlobal(text);
        // Returning false lets any bool start step write return StartFailed(...) as one statement.
        return false;
    }

    /// <summary>
    /// Reads a DirectInput device's state (GetDeviceState, vtable slot 9); when that fails, the
    /// device is acquired again (slot 7) for the next poll.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool PollInputDevice(void* device, uint size, void* state)
    {
        // A COM object's first pointer-sized field points to its vtable, so the methods are read
        // from there by slot index.
        void** vtable = *(void***)device;
        // A non-negative HRESULT counts as success; state then holds size bytes of device data.
        if (((delegate* unmanaged[Stdcall]<void*, uint, void*, int>)vtable[9])(device, size, state) >= 0)
        {
            return true;
        }
        ((delegate* unmanaged[Stdcall]<void*, int>)vtable[7])(device);
        // PollInput ignores this false result, so a failed read costs only that frame's update.
        return false;
    }

    /// <summary>
    /// Creates a DirectInput device (CreateDevice, slot 3) whose state is dataSize bytes (slot 11),
    /// shared with other programs while the window is in front (slot 13), and acquires it (slot 7).
    /// </summary>
    public static unsafe void* CreateInputDevice(void* directInput, Guid guid, uint dataSize, HWND__* hWnd)
    {
        void* device;
        // Slot 3 of the DirectInput interface writes the new device into device; a negative
        // HRESULT returns null, which CreateInputDevices reports as a failed start.
        if (((delegate* unmanaged[Stdcall]<void*, _GUID*, void**, IUnknown*, int>)(*(void***)directInput)[3])(directInput, (_GUID*)&guid, &device, null) < 0)
        {
            return null;
        }
        void** vtable = *(void***)device;
        // default leaves dwNumObjs at 0 and rgodf null, so the format names no individual objects.
        _DIDATAFORMAT format = default;
        format.dwSize = (uint)sizeof(_DIDATAFORMAT);
        format.dwObjSize = 24u;
        // DIDF_RELAXIS: the mouse reports motion.
        format.dwFlags = 2u;
        // 256 bytes for the keyboard and 16 for the mouse, the sizes PollKeyboard and PollMouse
        // later read into their buffers.
        format.dwDataSize = dataSize;
        // DISCL_NONEXCLUSIVE | DISCL_FOREGROUND
        if (((delegate* unmanaged[Stdcall]<void*, _DIDATAFORMAT*, int>)vtable[11])(device, &format) < 0
            || ((delegate* unmanaged[Stdcall]<void*, HWND__*, uint, int>)vtable[13])(device, hWnd, 6u) < 0)
        {
            // Either failure makes the result null, which CreateInputDevices checks.
            return null;
        }
        ((delegate* unmanaged[Stdcall]<void*, int>)vtable[7])(device);
        // The acquire result is not checked; PollInputDevice acquires again after each failed
        // read.
        return device;
    }

    /// <summary>
    /// These four helpers compute in double through Math and narrow the result to float; cos and
    /// sin behave exactly like cosf and sinf.
    /// </summary>
    public static float cosf(float _X)
    {
        return (float)Math.Cos((double)_X);
    }

    public static float sinf(float _X)
    {
        return (float)Math.Sin((double)_X);
    }

    public static float cos(float _X)
    {
        return (float)Math.Cos((double)_X);
    }

    public static float sin(float _X)
    {
        return (float)Math.Sin((double)_X);
    }

    [SpecialName]
    public static unsafe CCameraMgr* InitCameraMgr(CCameraMgr* @this)
    {
        return @this;
    }

    public static unsafe void DestroyCameraMgr(CCameraMgr* @this)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool gt(CCameraMgr* @this)
    {
        return true;
    }

    [SpecialName]
    public static unsafe CFontsMgr* InitFontsMgr(CFontsMgr* @this)
    {
        return @this;
    }

    public static unsafe void DestroyFontsMgr(CFontsMgr* @this)
    {
        // Destroying the manager deletes its four font display lists, so it has to run while the
        // GL context is still current.
        KillFonts(@this);
    }

    public static unsafe void KillFont(CFontsMgr* @this, uint @base)
    {
        // A base of 0 means the slot was never built: glGenLists returns 0 on failure, and @new
        // zeroed the field.
        if (@base != 0u)
        {
            // 96 is the count BuildFont generates, so the whole block of lists is freed.
            glDeleteLists(@base, 96);
        }
    }

    public static unsafe void PrintText(CFontsMgr* @this, uint @base, sbyte* str)
    {
        // A zero base or null text draws nothing and leaves the raster position as it was.
        if (@base != 0u && str != null)
        {
            // 131072 is GL_LIST_BIT; saving it lets glPopAttrib restore the list base that
            // glListBase changes.
            glPushAttrib(131072u);
            // Glyphs start at character 32, so the base is shifted down by 32: the byte 'A' (65)
            // calls list base - 32 + 65 = base + 33. Only codes 32 to 127 fall inside the 96
            // lists.
            glListBase(@base - 32u);
            // 5121 is GL_UNSIGNED_BYTE, so each byte of the string selects one list; strlen stops
            // at the terminator, so an empty string calls no lists.
            glCallLists((int)strlen(str), 5121u, (void*)str);
            glPopAttrib();
        }
    }

    public static unsafe void KillFonts(CFontsMgr* @this)
    {
        // Slots sit at offsets 0, 4, 8 and 12, the same number * 4 layout that GetFontBase and
        // BuildFont use.
        uint base0 = (uint)(*(int*)@this);
        if (base0 != 0u)
        {
            glDeleteLists(base0, 96);
        }
        uint base1 = (uint)(*(int*)((nint)@this + 4));
        if (base1 != 0u)
        {
            glDeleteLists(base1, 96);
        }
        uint base2 = (uint)(*(int*)((nint)@this + 8));
        if (base2 != 0u)
        {
            glDeleteLists(base2, 96);
        }
        uint base3 = (uint)(*(int*)((nint)@this + 12));
        if (base3 != 0u)
        {
            glDeleteLists(base3, 96);
        }
    }

    /// <summary>
    /// Returns the list base of font slot number; number is expected in 0..3, since only four slots
    /// are freed by KillFonts, and no range check is made.
    /// </summary>
    public static unsafe uint GetFontBase(CFontsMgr* @this, int number)
    {
        // Example: number 2 reads the int at offset 8, the 20-pixel font built by CreateManagers.
        return (uint)(*(int*)(number * 4 + (nint)@this));
    }

    /// <summary>
    /// Builds font slot number as 96 display lists, one per character from 32 upward, from a bold
    /// font height pixels high selected into dc.
    /// </summary>
    public static unsafe void BuildFont(CFontsMgr* @this, int number, HDC__* dc, int height)
    {
        // The 96 names are consecutive from @base. The negative height below asks CreateFontA for
        // a character height rather than a cell height, so number 3 with height 24 gives 24-pixel
        // glyphs.
        uint @base = glGenLists(96);
        // 700 is FW_BOLD; 4 and 4 are OUT_TT_PRECIS and ANTIALIASED_QUALITY.
        SelectObject(dc, CreateFontA(-height, 0, 0, 0, 700, 0u, 0u, 0u, 0u, 4u, 0u, 4u, 0u, FontFace));
        // The lists are filled from the font currently selected into dc, so SelectObject has to
        // come first; glyph 32 goes to @base and glyph 127 to @base + 95.
        wglUseFontBitmapsA(dc, 32u, 96u, @base);
        *(int*)(number * 4 + (nint)@this) = (int)@base;
    }

    /// <summary>
    /// InitHud sets the texture slot at offset 0 to -1, and CreateManagers then writes 0 there; the
    /// text pointer at offset 4 stays null until DrawPlayScreen sets it.
    /// </summary>
    [SpecialName]
    public static unsafe CHud* InitHud(CHud* @this)
    {
        *(int*)@this = -1;
        return @this;
    }

    public static unsafe void DestroyHud(CHud* @this)
    {
    }

    public static unsafe void SetHudView(CHud* @this)
    {
        // 5889 is GL_PROJECTION and 5888 GL_MODELVIEW; both are reset so that HUD coordinates map
        // straight onto the screen.
        glMatrixMode(5889u);
        glLoadIdentity();
        // A 133 by 100 box with top 0 and bottom 100, so y grows downward: (0,0) is the upper left
        // and (133,100) the lower right, whatever the window size.
        glOrtho(0, 133, 100, 0, -100, 100);
        glMatrixMode(5888u);
        glLoadIdentity();
    }

    public static unsafe void DrawIcon(CHud* @this, float PosX, float PosZ, int TexID)
    {
        // 3553 is GL_TEXTURE_2D; it is on only for this quad and switched off at the end, so later
        // untextured drawing is not affected.
        glEnable(3553u);
        // TexID indexes the plain array at offset 16 of the texture manager, not the mipmapped
        // one.
        glBindTexture(3553u, GetTexture(TextureMgr, TexID));
        // 7 is GL_QUADS; each corner gets its texture coordinate just before its vertex.
        glBegin(7u);
        glTexCoord2f(0f, 1f);
        // The icon is 13.3 by 10 HUD units, a tenth of the screen each way, and PosZ is its top
        // edge.
        float bottom = PosZ + 10f;
        glVertex2f(PosX, bottom);
        glTexCoord2f(1f, 1f);
        float right = PosX + 13.3f;
        glVertex2f(right, bottom);
        glTexCoord2f(1f, 0f);
        glVertex2f(right, PosZ);
        glTexCoord2f(0f, 0f);
        glVertex2f(PosX, PosZ);
        glEnd();
        glDisable(3553u);
    }

    public static unsafe void DrawPanel(CHud* @this)
    {
        // 3042 is GL_BLEND; the 0.5 alpha of the colour below makes the panel half transparent.
        glEnable(3042u);
        glColor4f(0.8f, 0.13f, 0.32f, 0.5f);
        glBegin(7u);
        // The panel covers x 112 to 133 and y 83 to 100, the lower-right corner of the HUD screen.
        glVertex2f(112f, 83f);
        glVertex2f(133f, 83f);
        glVertex2f(133f, 100f);
        glVertex2f(112f, 100f);
        glEnd();
        glColor3f(1f, 1f, 1f);
        // The raster position is set after glColor3f, so the text comes out white: GL latches the
        // current colour into the raster colour at glRasterPos.
        glRasterPos2f(113f, 86f);
        // Font slot 2 (20 pixels) prints the string at offset 4, which DrawPlayScreen points at
        // FpsText; PrintText skips it while the pointer is null.
        PrintText(FontsMgr, GetFontBase(FontsMgr, 2), *(sbyte**)((nint)@this + 4));
        // 770 and 771 are GL_SRC_ALPHA and GL_ONE_MINUS_SRC_ALPHA; 516 is GL_GREATER and 3008
        // GL_ALPHA_TEST, so icon texels with alpha 0 are discarded.
        glBlendFunc(770u, 771u);
        glAlphaFunc(516u, 0f);
        glEnable(3008u);
        glEnable(3553u);
        // The texture id comes from the HUD's offset 0, slot 0 after CreateManagers; the 10 by 10
        // quad at x 118 to 128 and y 88 to 98 sits inside the panel.
        glBindTexture(3553u, GetTexture(TextureMgr, *(int*)@this));
        glBegin(7u);
        glTexCoord2f(0f, 1f);
        glVertex2f(118f, 98f);
        glTexCoord2f(1f, 1f);
        glVertex2f(128f, 98f);
        glTexCoord2f(1f, 0f);
        glVertex2f(128f, 88f);
        glTexCoord2f(0f, 0f);
        glVertex2f(118f, 88f);
        glEnd();
        glDisable(3553u);
        // Only texturing and blending are switched off again; the alpha test enabled above stays
        // on for whatever is drawn next.
        glDisable(3042u);
    }

    [SpecialName]
    public static unsafe CObjectsMgr* InitObjectsMgr(CObjectsMgr* @this)
    {
        return @this;
    }

    public static unsafe void DestroyObjectsMgr(CObjectsMgr* @this)
    {
    }

    [SpecialName]
    public static unsafe CTextureMgr* InitTextureMgr(CTextureMgr* @this)
    {
        return @this;
    }

    public static unsafe void DestroyTextureMgr(CTextureMgr* @this)
    {
    }

    public static unsafe uint GetTexture(CTextureMgr* @this, int TextureID)
    {
        // Plain ids start at offset 16, after the pngInfo block that pngBind fills; slot n is at
        // 16 + 4n, and the 200 bytes up to 216 hold 50 slots.
        return (uint)(*(int*)(TextureID * 4 + (nint)@this + 16));
    }

    public static unsafe uint GetMipmappedTexture(CTextureMgr* @this, int TextureID)
    {
        // Mipmapped ids use the same slot numbers, at 216 + 4n.
        return (uint)(*(int*)(TextureID * 4 + (nint)@this + 216));
    }

    /// <summary>
    /// Binds a PNG file into slot TextureID of both id arrays, as it is at 16 and with mipmaps at
    /// 216; pngBind fills the pngInfo at the start of the manager.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LoadTexture(CTextureMgr* @this, int TextureID, sbyte* fileName)
    {
        // The file is opened only to test that it can be read; pngBind opens it again by name.
        _iobuf* file = fopen(fileName, ReadBinaryMode);
        if (file == null)
        {
            // The box shows the file name as its text; returning false makes CreateManagers stop
            // the start.
            MessageBoxA(null, fileName, TextureErrorCaption, 16u);
            return false;
        }
        fclose(file);
        // PNG_NOMIPMAP (0) or PNG_BUILDMIPMAPS (-1) with PNG_ALPHA (-2); 10496 and 10497 are
        // GL_CLAMP and GL_REPEAT, 9729 and 9987 GL_LINEAR and GL_LINEAR_MIPMAP_LINEAR.
        *(int*)(TextureID * 4 + (nint)@this + 16) = (int)pngBind(fileName, 0, -2, (pngInfo*)@this, 10496, 9729, 9729);
        *(int*)(TextureID * 4 + (nint)@this + 216) = (int)pngBind(fileName, -1, -2, (pngInfo*)@this, 10497, 9987, 9729);
        // Each pngBind call fills the pngInfo at offset 0 again, so afterwards it describes the
        // mipmapped load.
        return true;
    }

    public static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        // Compares all 16 bytes of both GUIDs and returns 1 or 0 as a C-style int; GuidEquals
        // below does the same.
        return memcmp((void*)rguid1, (void*)rguid2, 16u) == 0 ? 1 : 0;
    }

    public static unsafe int GuidEquals(_GUID* guidOne, _GUID* guidOther)
    {
        return memcmp((void*)guidOne, (void*)guidOther, 16u) == 0 ? 1 : 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsKeyDown(CKeyboard* @this, byte key)
    {
        // DirectInput marks a pressed key with the high bit of its byte: 0x80 >>> 7 gives 1 (down)
        // and 0x00 gives 0. key indexes the 256 bytes that start at offset 4.
        return (byte)(*(byte*)((nint)@this + key + 4) >>> 7) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsKeyUp(CKeyboard* @this, byte key)
    {
        // Example: byte 0x80 gives 1, and ~1 & 1 = 0, so the key is not up; byte 0x00 gives 0, and
        // ~0 & 1 = 1, so it is up.
        return ((~(*(byte*)((nint)@this + key + 4) >>> 7)) & 1) != 0;
    }

    /// <summary>
    /// Reads the keyboard's 256 key bytes into the buffer at 4; the device pointer follows it at 264.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool PollKeyboard(CKeyboard* @this)
    {
        return PollInputDevice(*(void**)((nint)@this + 264), 256u, (void*)((nint)@this + 4));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsButtonDown(CMouse* @this, int button)
    {
        // The four button bytes sit at offsets 36 to 39, at the end of the mouse state read at 24;
        // button 0 is the left button and 1 the right.
        return (byte)(*(byte*)((nint)@this + button + 36) >>> 7) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsButtonUp(CMouse* @this, int button)
    {
        return ((~(*(byte*)((nint)@this + button + 36) >>> 7)) & 1) != 0;
    }

    public static unsafe int GetWheel(CMouse* @this)
    {
        // Offset 32 holds lZ, the wheel movement since the previous read.
        return *(int*)((nint)@this + 32);
    }

    /// <summary>
    /// Offsets 24 and 28 hold lX and lY, the relative motion from the last poll; the ints are
    /// converted to float for MoveCursor.
    /// </summary>
    public static unsafe void GetMotion(CMouse* @this, float* dx, float* dy)
    {
        *dx = *(int*)((nint)@this + 24);
        *dy = *(int*)((nint)@this + 28);
    }

    /// <summary>
    /// Reads DIMOUSESTATE into 24..40 from the device kept at 8.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool PollMouse(CMouse* @this)
    {
        // 16 bytes are three ints plus four button bytes, which fill offsets 24 through 39.
        return PollInputDevice(*(void**)((nint)@this + 8), 16u, (void*)((nint)@this + 24));
    }

    [SpecialName]
    public static unsafe CGamepad* InitGamepad(CGamepad* @this)
    {
        *(int*)((nint)@this + 4) = 0;
        *(int*)((nint)@this + 8) = 0;
        *(sbyte*)@this = 0;
        return @this;
    }

    public static unsafe void DestroyGamepad(CGamepad* @this)
    {
    }

    [SpecialName]
    public static unsafe CMouse* InitMouse(CMouse* @this)
    {
        return @this;
    }

    /// <summary>
    /// Creates the DirectInput object at offset 0, then the keyboard and mouse devices; the cursor
    /// starts in the middle of the HUD screen.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CreateInputDevices(CInputSystem* @this, HINSTANCE__* hInstance, HWND__* hWnd)
    {
        Guid directInput8 = new Guid("BF798030-483A-4DA2-AA99-5D64ED369700");
        // 0x0800 requests DirectInput version 8; the interface pointer is written into the first
        // field of the input system, where CreateInputDevice later reads it.
        if (DirectInput8Create(hInstance, 0x0800u, (_GUID*)&directInput8, (void**)@this, null) < 0)
        {
            return false;
        }
        *(void**)((nint)Keyboard + 264) = CreateInputDevice(*(void**)@this, new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000"), 256u, hWnd);
        *(void**)((nint)Mouse + 8) = CreateInputDevice(*(void**)@this, new Guid("6F1D2B60-D5A0-11CF-BFC7-444553540000"), 16u, hWnd);
        *(float*)Mouse = 66.5f;
        *(float*)((nint)Mouse + 4) = 50f;
        // Both devices are attempted before this check, so a failed keyboard still leaves the
        // mouse set; either one null stops the start.
        return *(void**)((nint)Keyboard + 264) != null && *(void**)((nint)Mouse + 8) != null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsButtonDown(CInputSystem* @this, int button)
    {
        // @this is not read; this returns false while Mouse is null.
        return Mouse != null && (*(byte*)(button + (nint)Mouse + 36) & 128) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsButtonUp(CInputSystem* @this, int button)
    {
        // IsButtonDown and IsButtonUp both return false while Mouse is null, so neither can be
        // inferred from the other.
        return Mouse != null && ((~(*(byte*)(button + (nint)Mouse + 36) >>> 7)) & 1) != 0;
    }

    public static unsafe int GetWheel(CInputSystem* @this)
    {
        // Gives 0 while no mouse exists.
        return Mouse != null ? *(int*)((nint)Mouse + 32) : 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsKeyDown(CInputSystem* @this, sbyte key)
    {
        // The sbyte key is cast to byte, so codes 128 to 255 index the upper half of the table
        // instead of going negative: key -1 reads byte 255.
        return Keyboard != null && (*(byte*)((nint)Keyboard + (byte)key + 4) & 128) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsKeyUp(CInputSystem* @this, sbyte key)
    {
        return Keyboard != null && ((~(*(byte*)((nint)Keyboard + (byte)key + 4) >>> 7)) & 1) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool PollInput(CInputSystem* @this)
    {
        // A missing device is skipped and the poll results are ignored, so PollInput always
        // returns true.
        if (Keyboard != null)
        {
            PollKeyboard(Keyboard);
        }
        if (Mouse != null)
        {
            PollMouse(Mouse);
        }
        return true;
    }

    public static unsafe void DrawCursor(CInputSystem* @this)
    {
        // Coordinates are HUD units, so SetHudView must have run first; the cursor is a white 1 by
        // 1 square whose lower edge on screen is the cursor y.
        glColor3f(1f, 1f, 1f);
        glBegin(7u);
        glVertex2f(*(float*)Mouse, *(float*)((nint)Mouse + 4) - 1f);
        glVertex2f(*(float*)Mouse + 1f, *(float*)((nint)Mouse + 4) - 1f);
        glVertex2f(*(float*)Mouse + 1f, *(float*)((nint)Mouse + 4));
        glVertex2f(*(float*)Mouse, *(float*)((nint)Mouse + 4));
        glEnd();
    }

    /// <summary>
    /// The three steps run in this order each frame; UpdateButtonFlags reads the button state, so
    /// the devices must already have been polled.
    /// </summary>
    public static unsafe void UpdateInput(CInputSystem* @this)
    {
        MoveCursor(@this);
        UpdateButtonFlags(@this);
        ClampCursor(@this);
    }

    /// <summary>
    /// Moves the cursor by the mouse's relative motion, scaled from the 640 by 480 window to the 133
    /// by 100 HUD screen.
    /// </summary>
    public static unsafe void MoveCursor(CInputSystem* @this)
    {
        float dx;
        float dy;
        // Example: a move of 64 counts in x adds 64 * 133 / 640 = 13.3 units, and a move of 48 in
        // y adds 48 * 100 / 480 = 10.
        GetMotion(Mouse, &dx, &dy);
        *(float*)Mouse += dx * 133f / 640f;
        *(float*)((nint)Mouse + 4) += dy * 100f / 480f;
    }

    /// <summary>
    /// Flags 68 and 69 are set from the left and right buttons and then cleared again in the same
    /// call, so no caller sees them set after UpdateButtonFlags returns.
    /// </summary>
    public static unsafe void UpdateButtonFlags(CInputSystem* @this)
    {
        *(sbyte*)((nint)@this + 68) = 0;
        *(sbyte*)((nint)@this + 69) = 0;
        // Only the left (36) and right (37) button bytes are read; offsets 68 and 69 are flag
        // bytes of the input system itself.
        if (Mouse != null && (*(byte*)((nint)Mouse + 36) & 128) != 0)
        {
            *(sbyte*)((nint)@this + 68) = 1;
        }
        if (Mouse != null && (*(byte*)((nint)Mouse + 37) & 128) != 0)
        {
            *(sbyte*)((nint)@this + 69) = 1;
        }
        if (*(byte*)((nint)@this + 68) != 0)
        {
            *(sbyte*)((nint)@this + 68) = 0;
        }
        if (*(byte*)((nint)@this + 69) != 0)
        {
            *(sbyte*)((nint)@this + 69) = 0;
        }
    }

    /// <summary>
    /// Keeps the cursor on the HUD screen with its whole one-unit square visible; DrawCursor draws
    /// it from y - 1 to y.
    /// </summary>
    public static unsafe void ClampCursor(CInputSystem* @this)
    {
        *(float*)Mouse = Math.Min(Math.Max(*(float*)Mouse, 0f), 132f);
        *(float*)((nint)Mouse + 4) = Math.Min(Math.Max(*(float*)((nint)Mouse + 4), 1f), 100f);
    }

    /// <summary>
    /// The null checks let this run after CreateManagers has stopped part way.
    /// </summary>
    public static unsafe void DeleteManagers(CMain* @this)
    {
        // FontsMgr goes first; its destroy deletes GL display lists, which needs the context that
        // Main releases only afterwards in KillGLWindow.
        if (FontsMgr != null)
        {
            DestroyFontsMgr(FontsMgr);
            delete(FontsMgr);
        }
        if (TextureMgr != null)
        {
            DestroyTextureMgr(TextureMgr);
            delete(TextureMgr);
        }
        // Input has no Init or Destroy step; when it is still null, delete does nothing.
        delete(Input);
        if (CameraMgr != null)
        {
            DestroyCameraMgr(CameraMgr);
            delete(CameraMgr);
        }
        if (Hud != null)
        {
            DestroyHud(Hud);
            delete(Hud);
        }
        if (KatamariMgr != null)
        {
            DestroyKatamariMgr(KatamariMgr);
            delete(KatamariMgr);
        }
        if (ObjectsMgr != null)
        {
            DestroyObjectsMgr(ObjectsMgr);
            delete(ObjectsMgr);
        }
        if (Music != null)
        {
            DestroyMusic(Music);
            delete(Music);
        }
        if (Gamepad != null)
        {
            DestroyGamepad(Gamepad);
            delete(Gamepad);
        }
    }

    public static unsafe void* DeleteFontsMgr(CFontsMgr* @this, uint flags)
    {
        DestroyFontsMgr(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteTextureMgr(CTextureMgr* @this, uint flags)
    {
        DestroyTextureMgr(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteCameraMgr(CCameraMgr* @this, uint flags)
    {
        DestroyCameraMgr(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteHud(CHud* @this, uint flags)
    {
        DestroyHud(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteKatamariMgr(CKatamariMgr* @this, uint flags)
    {
        DestroyKatamariMgr(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteObjectsMgr(CObjectsMgr* @this, uint flags)
    {
        DestroyObjectsMgr(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteMusic(CMusic* @this, uint flags)
    {
        DestroyMusic(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void* DeleteGamepad(CGamepad* @this, uint flags)
    {
        DestroyGamepad(@this);
        if ((flags & 1u) != 0u)
        {
            delete(@this);
        }
        return @this;
    }

    public static unsafe void ResizeGLScene(CMain* @this, int width, int height)
    {
        // A zero height, as from a minimised window, becomes 1 so the aspect ratio below never
        // divides by zero.
        if (height == 0)
        {
            height = 1;
        }
        glViewport(0, 0, width, height);
        glMatrixMode(5889u);
        glLoadIdentity();
        // Example: 640 by 480 gives aspect 1.333 with a 45 degree vertical field of view and depth
        // from 0.1 to 2000.
        gluPerspective(45d, (float)width / height, 0.1f, 2000.0);
        glMatrixMode(5888u);
        glLoadIdentity();
    }

    public static unsafe HDC__* GetDeviceContext(CMain* @this)
    {
        // The device context pointer sits at 28084, just before the key table that starts at
        // 28092.
        return *(HDC__**)((nint)@this + 28084);
    }

    public static unsafe int GetActive(CMain* @this)
    {
        // WndProc writes this on WM_ACTIVATE, and MainLoop reads it to decide whether to draw.
        return *(int*)((nint)@this + 28080);
    }

    public static unsafe void SetActive(CMain* @this, int truefalse)
    {
        *(int*)((nint)@this + 28080) = truefalse;
    }

    public static unsafe int GetFullscreen(CMain* @this)
    {
        return *(int*)((nint)@this + 28076);
    }

    public static unsafe void SetFullscreen(CMain* @this, int truefalse)
    {
        *(int*)((nint)@this + 28076) = truefalse;
    }

    public static unsafe int GetKey(CMain* @this, uint KeyNumber)
    {
        // Each key code owns four bytes from offset 28092, so codes 0 to 255 fill exactly 1024
        // bytes and end at 29116, where DrawGLScene keeps its frame start tick.
        return *(int*)((int)(KeyNumber * 4u) + (nint)@this + 28092);
    }

    public static unsafe void SetKey(CMain* @this, uint KeyNumber, int truefalse)
    {
        *(int*)((int)(KeyNumber * 4u) + (nint)@this + 28092) = truefalse;
    }

    /// <summary>
    /// Stores the start tick at offset 29116, draws by the state at 28060 and then waits until at
    /// least 12 ms have passed, which holds the loop near 1000 / 12 = 83 frames per second.
    /// </summary>
    public static unsafe int DrawGLScene(CMain* @this)
    {
        *(uint*)((nint)@this + 29116) = GetTickCount();
        // 16640 clears both the colour buffer and the depth buffer.
        glClear(16640u);
        glLoadIdentity();
        glColor3f(1f, 1f, 1f);
        int state = *(int*)((nint)@this + 28060);
        // 10 is the title screen and 11 play; any other state clears the screen and draws nothing.
        if (state == 10)
        {
            DrawTitleScreen(@this);
        }
        else if (state == 11)
        {
            DrawPlayScreen(@this);
        }
        // Unsigned subtraction keeps the wait right when GetTickCount wraps: 5 - 4294967290 gives
        // 11 as a uint.
        while (GetTickCount() - *(uint*)((nint)@this + 29116) < 12u)
        {
        }
        // Always 1; MainLoop does not use the value.
        return 1;
    }

    /// <summary>
    /// Draws the play screen: the lower-right panel shows the frame count of the last second.
    /// </summary>
    public static unsafe void DrawPlayScreen(CMain* @this)
    {
        // SetHudView resets both matrices, replacing the perspective projection from ResizeGLScene
        // for this frame.
        SetHudView(Hud);
        *(sbyte**)((nint)Hud + 4) = itoa(*(int*)((nint)@this + 28064), FpsText, 10);
        // Example: 60 frames in the last second make itoa write "60" into FpsText, and the panel
        // prints it.
        DrawPanel(Hud);
    }

    /// <summary>
    /// Draws the title screen: the HUD icon in the upper middle, a line of text and the cursor; a
    /// left click starts play (state 11).
    /// </summary>
    public static unsafe void DrawTitleScreen(CMain* @this)
    {
        SetHudView(Hud);
        // 59.85 + 13.3 / 2 = 66.5 = 133 / 2, so the icon is centred horizontally and spans y 20 to
        // 30; its texture slot is the HUD's offset 0.
        DrawIcon(Hud, 59.85f, 20f, *(int*)Hud);
        // The text starts at x 49 and y 60, below the icon.
        glRasterPos2f(49f, 60f);
        PrintText(FontsMgr, GetFontBase(FontsMgr, 3), TitleText);
        DrawCursor(Input);
        // Button 0 is the left button; the new state takes effect on the next DrawGLScene, which
        // reads the state before calling this.
        if (IsButtonDown(Input, 0))
        {
            *(int*)((nint)@this + 28060) = 11;
        }
    }

    public static unsafe void UpdateFps(CMain* @this)
    {
        // Offset 28072 counts the frames since the last once-a-second reset.
        int frames = *(int*)((nint)@this + 28072) + 1;
        *(int*)((nint)@this + 28072) = frames;
        int parity = frames % 2;
        // Odd counts stamp the time in seconds at offset 44 and even counts at offset 36.
        if (parity == 1)
        {
            *(float*)((nint)@this + 44) = GetTickCount() * 0.001f;
        }
        else if (parity == 0)
        {
            *(float*)((nint)@this + 36) = GetTickCount() * 0.001f;
        }
        // More than one second since the stamp at 28068 moves the count into 28064 for display and
        // restarts counting; for example, 84 frames in 1.01 s shows 84.
        if (GetTickCount() * 0.001f - *(float*)((nint)@this + 28068) > 1f)
        {
            *(int*)((nint)@this + 28064) = *(int*)((nint)@this + 28072);
            *(int*)((nint)@this + 28072) = 0;
            *(float*)((nint)@this + 28068) = GetTickCount() * 0.001f;
        }
    }

    /// <summary>
    /// The program starts on the title screen (state 10), active and windowed, with its counters at 0.
    /// </summary>
    [SpecialName]
    public static unsafe CMain* InitMain(CMain* @this)
    {
        *(int*)((nint)@this + 28060) = 10;
        // Active starts at 1, so MainLoop draws before any WM_ACTIVATE arrives.
        SetActive(@this, 1);
        SetFullscreen(@this, 0);
        return @this;
    }

    /// <summary>
    /// Opens the window with an OpenGL context current on its device context; the instance, the
    /// window and the context are kept at 0, 8 and 16.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CreateGLWindow(CMain* @this, int width, int height)
    {
        // The module handle is kept at offset 0 for the window class, DirectInput8Create and
        // UnregisterClassA.
        HINSTANCE__* instance = GetModuleHandleA(null);
        *(HINSTANCE__**)@this = instance;
        tagWNDCLASSA windowClass = default;
        // CS_HREDRAW | CS_VREDRAW | CS_OWNDC
        windowClass.style = 35u;
        windowClass.lpfnWndProc = (void*)Marshal.GetFunctionPointerForDelegate(WndProcDelegate);
        windowClass.hInstance = instance;
        windowClass.lpszClassName = WindowClassName;
        // RegisterClassA returns a class atom, and 0 on failure.
        if (RegisterClassA(&windowClass) == 0)
        {
            return StartFailed("The window class could not be registered.");
        }
        // WS_EX_APPWINDOW | WS_EX_WINDOWEDGE; WS_OVERLAPPEDWINDOW | WS_CLIPSIBLINGS | WS_CLIPCHILDREN
        HWND__* hWnd = CreateWindowExA(262400u, WindowClassName, WindowTitle, 114229248u, 0, 0, width, height, null, null, instance, null);
        *(HWND__**)((nint)@this + 8) = hWnd;
        // The handle is stored before this check, so after a failure KillGLWindow finds null,
        // skips DestroyWindow and still unregisters the class.
        if (hWnd == null)
        {
            return StartFailed("The window could not be created.");
        }
        // On a CS_OWNDC window GetDC returns the window's private device context, which stays
        // valid for the window's life, so it is kept at 28084 and reused by SwapBuffers every
        // frame.
        HDC__* dc = GetDC(hWnd);
        *(HDC__**)((nint)@this + 28084) = dc;
        tagPIXELFORMATDESCRIPTOR pixelFormat = default;
        pixelFormat.nSize = (ushort)sizeof(tagPIXELFORMATDESCRIPTOR);
        pixelFormat.nVersion = 1;
        // PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER, RGBA with 16-bit colour and depth
        pixelFormat.dwFlags = 37u;
        pixelFormat.cColorBits = 16;
        pixelFormat.cDepthBits = 16;
        // ChoosePixelFormat returns the index of the closest match, or 0 when none fits; a null dc
        // counts as no match.
        int format = dc == null ? 0 : ChoosePixelFormat(dc, &pixelFormat);
        if (format == 0 || SetPixelFormat(dc, format, &pixelFormat) == 0)
        {
            return StartFailed("No pixel format fits the window.");
        }
        // As with the window, the context is stored before its check, so KillGLWindow can delete a
        // context that failed to become current.
        HGLRC__* context = wglCreateContext(dc);
        *(HGLRC__**)((nint)@this + 16) = context;
        if (context == null || wglMakeCurrent(dc, context) == 0)
        {
            return StartFailed("The GL rendering context could not be made current.");
        }
        // SW_SHOW
        ShowWindow(hWnd, 5);
        // WM_SIZE messages sent during CreateWindowExA reach ResizeGLScene before any context is
        // current, when GL calls have no effect, so the projection is set again here.
        ResizeGLScene(@this, width, height);
        // GL_SMOOTH; the depth test passes GL_LEQUAL; GL_PERSPECTIVE_CORRECTION_HINT is GL_NICEST.
        glShadeModel(7425u);
        // Clears to black; 2929 enables GL_DEPTH_TEST, with the cleared depth of 1.0 as the far
        // value.
        glClearColor(0f, 0f, 0f, 0.5f);
        glClearDepth(1.0);
        glEnable(2929u);
        glDepthFunc(515u);
        glHint(3152u, 4354u);
        return true;
    }

    /// <summary>
    /// Undoes CreateGLWindow; the parts it never made are null and skipped.
    /// </summary>
    public static unsafe void KillGLWindow(CMain* @this)
    {
        HWND__* hWnd = *(HWND__**)((nint)@this + 8);
        HGLRC__* context = *(HGLRC__**)((nint)@this + 16);
        // The context is released from the thread before it is deleted, so no current context is
        // left pointing at a deleted one.
        if (context != null)
        {
            wglMakeCurrent(null, null);
            wglDeleteContext(context);
        }
        // The device context at 28084 is still null when CreateGLWindow stopped before GetDC or
        // GetDC failed.
        if (GetDeviceContext(@this) != null)
        {
            ReleaseDC(hWnd, GetDeviceContext(@this));
        }
        // The window is destroyed before UnregisterClassA, which fails while any window of the
        // class still exists.
        if (hWnd != null)
        {
            DestroyWindow(hWnd);
        }
        // Runs even when RegisterClassA failed; the result is ignored.
        UnregisterClassA(WindowClassName, *(HINSTANCE__**)@this);
    }

    /// <summary>
    /// Creates every manager that DeleteManagers tears down, with the four fonts, the HUD icon in
    /// texture slot 0 and the input devices.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CreateManagers(CMain* @this)
    {
        FontsMgr = InitFontsMgr((CFontsMgr*)@new((uint)sizeof(CFontsMgr)));
        for (int number = 0; number < 4; number++)
        {
            // Slots 0 to 3 get heights 12, 16, 20 and 24; the play panel uses slot 2 and the title
            // screen slot 3.
            BuildFont(FontsMgr, number, GetDeviceContext(@this), 12 + number * 4);
        }
        TextureMgr = InitTextureMgr((CTextureMgr*)@new((uint)sizeof(CTextureMgr)));
        // Texture slot 0 holds the icon file; when it cannot be read, the start ends after the
        // message box from LoadTexture, with no second box.
        if (!LoadTexture(TextureMgr, 0, IconFile))
        {
            return false;
        }
        // Input gets no Init and stays zeroed; its first field receives the DirectInput interface
        // in CreateInputDevices.
        Input = (CInputSystem*)@new((uint)sizeof(CInputSystem));
        Keyboard = (CKeyboard*)@new((uint)sizeof(CKeyboard));
        // Keyboard and Mouse must exist before CreateInputDevices, which writes the device
        // pointers into them through the globals.
        Mouse = InitMouse((CMouse*)@new((uint)sizeof(CMouse)));
        if (!CreateInputDevices(Input, *(HINSTANCE__**)@this, *(HWND__**)((nint)@this + 8)))
        {
            return StartFailed("DirectInput could not be set up.");
        }
        CameraMgr = InitCameraMgr((CCameraMgr*)@new((uint)sizeof(CCameraMgr)));
        // The -1 from InitHud is replaced at once by 0, the slot that LoadTexture filled above.
        Hud = InitHud((CHud*)@new((uint)sizeof(CHud)));
        *(int*)Hud = 0;
        KatamariMgr = InitKatamariMgr((CKatamariMgr*)@new((uint)sizeof(CKatamariMgr)));
        ObjectsMgr = InitObjectsMgr((CObjectsMgr*)@new((uint)sizeof(CObjectsMgr)));
        Music = InitMusic((CMusic*)@new((uint)sizeof(CMusic)));
        Gamepad = InitGamepad((CGamepad*)@new((uint)sizeof(CGamepad)));
        // None of these last steps reports a failure, so reaching here means the start succeeded.
        return true;
    }

    /// <summary>
    /// Handles window messages until WM_QUIT and draws a frame between them while the window is
    /// active; Escape ends the loop. Returns the quit code.
    /// </summary>
    public static unsafe int MainLoop(CMain* @this)
    {
        tagMSG msg;
        // PeekMessageA does not block, so the loop keeps spinning: it draws while the window is
        // active and only checks for messages while it is not.
        while (true)
        {
            // PM_REMOVE; 18 is WM_QUIT.
            if (PeekMessageA(&msg, null, 0u, 0u, 1u) != 0)
            {
                // WM_QUIT is never dispatched; its wParam, the code from PostQuitMessage(0),
                // becomes the return value.
                if (msg.message == 18u)
                {
                    return (int)msg.wParam;
                }
                // TranslateMessage adds character messages for key presses before DispatchMessageA
                // hands the message to WndProc.
                TranslateMessage(&msg);
                DispatchMessageA(&msg);
            }
            else if (GetActive(@this) != 0)
            {
                // 27 is VK_ESCAPE.
                if (GetKey(@this, 27u) != 0)
                {
                    // Escape returns 0 at once without a WM_QUIT; Main then tears down as usual.
                    return 0;
                }
                // Polling comes first because UpdateInput and the title screen's click test read
                // the freshly polled device state.
                PollInput(Input);
                UpdateInput(Input);
                DrawGLScene(@this);
                // The back buffer drawn by DrawGLScene is shown only now, after its 12 ms wait.
                SwapBuffers(GetDeviceContext(@this));
                // Frames are counted after the swap, so the panel reports frames that were
                // actually shown.
                UpdateFps(@this);
            }
        }
    }
}
