/*
 * Drives the program end to end under xUnit. Each test builds the app with a window and its
 * managers, calls program functions directly, and checks the effects. Checks use OpenGL queries,
 * raw reads of object memory at byte offsets, and real input sent with xdotool. Screen checks map
 * HUD units, 133 wide and 100 tall with y growing downward, onto the 640 by 480 back buffer. Tests
 * run one at a time because they share one display and the process-wide Module.App.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

// One X display, and a GL context is current on one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program as Main does and ends it the same way.
/// </summary>
public unsafe class GameTests : IDisposable
{
    [DllImport("libGL.so.1")] static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, byte* pixels);
    [DllImport("libGL.so.1")] static extern void glGetIntegerv(uint name, int* values);
    [DllImport("libGL.so.1")] static extern void glGetFloatv(uint name, float* values);
    [DllImport("libGL.so.1")] static extern byte glIsList(uint list);
    [DllImport("libGL.so.1")] static extern byte glIsTexture(uint texture);
    [DllImport("libGL.so.1")] static extern void glGetTexLevelParameteriv(uint target, int level, uint name, int* value);

    /// <summary>
    /// The same object is stored in Module.App, so program code reading the global and the tests
    /// see one state.
    /// </summary>
    readonly CMain* app;
    /// <summary>
    /// Set by a test that has already called DeleteManagers, so that Dispose does not free the
    /// managers a second time.
    /// </summary>
    bool torn;

    public GameTests()
    {
        // InitMain runs on raw memory from @new, sized by the CMain blob. The window is made
        // before the managers, and Dispose undoes the two in the reverse order.
        app = Module.App = Module.InitMain((CMain*)Module.@new((uint)sizeof(CMain)));
        Assert.True(Module.CreateGLWindow(app, 640, 480));
        Assert.True(Module.CreateManagers(app));
    }

    public void Dispose()
    {
        if (!torn)
        {
            Module.DeleteManagers(app);
        }
        Module.KillGLWindow(app);
        Module.delete(app);
    }

    int State
    {
        // The program's screen state: 10 right after start is the title screen, and 11 is play,
        // which a left click on the title screen switches to.
        get => *(int*)((nint)app + 28060);
        set => *(int*)((nint)app + 28060) = value;
    }

    /// <summary>Non-clear pixels of the back buffer inside a HUD-unit box on the 640 by 480 window.</summary>
    static int Lit(float left, float top, float right, float bottom)
    {
        // Worked example for Lit(64, 22, 69, 28): x = 40960/133 gives 307, y = 480 − 134.4 gives
        // 345, width = 332 − 307 = 25, height = 374 − 345 = 29. GL rows count up from the bottom,
        // so the HUD box's bottom edge gives y.
        int x = (int)(left * 640 / 133), y = (int)(480 - bottom * 480 / 100);
        // Width and height are raised to at least 1, so a box thinner than a pixel still reads one
        // pixel.
        int width = Math.Max(1, (int)(right * 640 / 133) - x), height = Math.Max(1, (int)(480 - top * 480 / 100) - y);
        byte[] pixels = new byte[width * height * 4];
        fixed (byte* p = pixels)
        {
            // Reads RGBA bytes, four per pixel, matching the array's size.
            glReadPixels(x, y, width, height, 0x1908u, 0x1401u, p);
        }
        int lit = 0;
        for (int i = 0; i < pixels.Length; i += 4)
        {
            // A pixel counts as lit when any colour channel is nonzero and alpha is ignored, so a
            // box reads 0 only where the frame was cleared to black.
            lit += pixels[i] + pixels[i + 1] + pixels[i + 2] > 0 ? 1 : 0;
        }
        return lit;
    }

    static (int, int, int) Colour(float hudX, float hudY)
    {
        byte* rgba = stackalloc byte[4];
        // Reads one pixel at the HUD point, with the same mapping as Lit.
        glReadPixels((int)(hudX * 640 / 133), (int)(480 - hudY * 480 / 100), 1, 1, 0x1908u, 0x1401u, rgba);
        return (rgba[0], rgba[1], rgba[2]);
    }

    static void Xdotool(string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
        {
            // Waiting for xdotool makes sure the key or mouse event has happened before the test
            // polls.
            process.WaitForExit();
        }
    }

    static void QuitSoon(int code)
    {
        // The 300 ms delay lets MainLoop start on the test thread first; the posted code comes
        // back as MainLoop's return value, as the tests check with 3 and 4.
        new Thread(() => { Thread.Sleep(300); Module.PostQuitMessage(code); }).Start();
    }

    [Fact]
    public void StartMakesEveryManager_AndTeardownFreesThem()
    {
        Assert.True(Module.GetDeviceContext(app) != null);
        Assert.True(Module.FontsMgr != null && Module.TextureMgr != null && Module.Input != null && Module.Keyboard != null);
        Assert.True(Module.Mouse != null && Module.CameraMgr != null && Module.Hud != null && Module.KatamariMgr != null);
        Assert.True(Module.ObjectsMgr != null && Module.Music != null && Module.Gamepad != null);
        Assert.Equal(10, State);
        // The HUD's first int is a texture slot, whose texture must be a live GL texture.
        Assert.Equal(1, glIsTexture(Module.GetTexture(Module.TextureMgr, *(int*)Module.Hud)));
        uint font = Module.GetFontBase(Module.FontsMgr, 0);
        Assert.Equal(1, glIsList(font));
        Module.DeleteManagers(app);
        torn = true;
        // DeleteManagers must have released the font's display lists.
        Assert.Equal(0, glIsList(font));
    }

    [Fact]
    public void WindowMessagesKeepKeyTableAndActiveFlag_AndTheLoopEnds()
    {
        // Key-down message 256 and then key-up message 257 for key code 65 set and clear that
        // entry of the app's key table.
        Module.WndProc(null, 256u, 65u, 0);
        Assert.Equal(1, Module.GetKey(app, 65u));
        Module.WndProc(null, 257u, 65u, 0);
        Assert.Equal(0, Module.GetKey(app, 65u));

        // Minimised: inactive, so the loop draws no frame before the quit arrives.
        Module.WndProc(null, 6u, 1u << 16, 0);
        Assert.Equal(0, Module.GetActive(app));
        QuitSoon(3);
        Assert.Equal(3, Module.MainLoop(app));
        // Frame count plus frame rate stays 0, so no frame was drawn or counted.
        Assert.Equal(0, *(int*)((nint)app + 28072) + *(int*)((nint)app + 28064));

        // Active: input is polled and frames are drawn and counted until the quit arrives.
        Module.WndProc(null, 6u, 1u, 0);
        Assert.Equal(1, Module.GetActive(app));
        *(byte*)((nint)Module.Keyboard + 4 + 48) = 0x80;
        QuitSoon(4);
        Assert.Equal(4, Module.MainLoop(app));
        Assert.True(*(int*)((nint)app + 28072) + *(int*)((nint)app + 28064) > 0);
        Assert.False(Module.IsKeyDown(Module.Keyboard, 48));

        // WM_CLOSE posts the quit.
        Module.WndProc(null, 16u, 0u, 0);
        // No quit is posted from a thread here; the quit that WM_CLOSE posts is what ends this
        // loop with code 0.
        Assert.Equal(0, Module.MainLoop(app));

        // Escape in the key table ends the loop.
        Module.WndProc(null, 256u, 27u, 0);
        Assert.Equal(0, Module.MainLoop(app));
    }

    [Fact]
    public void WmSizeReachesResizeGLScene_WithHeightZeroRaisedToOne()
    {
        int* viewport = stackalloc int[4];
        // The lParam packs width into the low 16 bits and height into the high 16, so 320 | 200 <<
        // 16 gives a 320 by 200 viewport.
        Module.WndProc(null, 5u, 0u, 320 | 200 << 16);
        glGetIntegerv(0x0BA2u, viewport);
        Assert.Equal(new[] { 0, 0, 320, 200 }, new[] { viewport[0], viewport[1], viewport[2], viewport[3] });
        // Height is 0 here, and the viewport comes back 1 tall.
        Module.WndProc(null, 5u, 0u, 320);
        glGetIntegerv(0x0BA2u, viewport);
        Assert.Equal(new[] { 0, 0, 320, 1 }, new[] { viewport[0], viewport[1], viewport[2], viewport[3] });
        float* projection = stackalloc float[16];
        glGetFloatv(0x0BA7u, projection);
        // A perspective matrix's element 5 is 1/tan(fovy/2), so π/8 means a 45-degree field of
        // view. Element 0 is that value divided by the aspect, 320/1 = 320.
        Assert.Equal(1 / Math.Tan(Math.PI / 8), projection[5], 3);
        Assert.Equal(projection[5] / 320, projection[0], 5);
    }

    [Fact]
    public void TitleScreenDrawsIconAndCursor_AndALeftClickStartsPlay()
    {
        Module.DrawGLScene(app);
        // The first two boxes hold the icon and the cursor at the HUD's middle, 66.5 across, while
        // the lower-right box must stay unlit.
        Assert.True(Lit(64, 22, 69, 28) > 0);
        Assert.True(Lit(66.5f, 49, 67.5f, 50) > 0);
        Assert.True(Lit(49, 55, 90, 62) > 0);
        Assert.Equal(0, Lit(90, 70, 130, 95));
        Assert.Equal(10, State);

        *(byte*)((nint)Module.Mouse + 36) = 0x80;
        // The left button's state byte now reads down, so this frame moves the state from 10 to
        // 11.
        Module.DrawGLScene(app);
        Assert.Equal(11, State);
    }

    [Fact]
    public void PlayScreenDrawsThePanelWithTheFps()
    {
        State = 11;
        *(int*)((nint)app + 28064) = 42;
        Module.DrawGLScene(app);
        // The frame rate at 28064 becomes the HUD's text: after one frame the string pointed to at
        // Hud+4 reads "42".
        Assert.Equal("42", Marshal.PtrToStringAnsi((IntPtr)(*(sbyte**)((nint)Module.Hud + 4))));
        // The panel's colour, 0.8, 0.13, 0.32, over the cleared frame.
        Assert.Equal((204, 33, 82), Colour(130, 85));
        Assert.Equal(0, Lit(20, 20, 60, 60));
    }

    [Fact]
    public void FourFontsAreBuilt_PrintTextDrawsWithThem_AndDeleteFontsMgrFreesThem()
    {
        uint[] bases = { Module.GetFontBase(Module.FontsMgr, 0), Module.GetFontBase(Module.FontsMgr, 1), Module.GetFontBase(Module.FontsMgr, 2), Module.GetFontBase(Module.FontsMgr, 3) };
        // Each of the four font slots has its own display-list base, and none of them is 0.
        Assert.Equal(4, new System.Collections.Generic.HashSet<uint>(bases).Count);
        Assert.DoesNotContain(0u, bases);
        sbyte* text = (sbyte*)Marshal.StringToHGlobalAnsi("ABC");
        Module.glClear(16640u);
        Module.SetHudView(Module.Hud);
        Module.glRasterPos2f(10f, 50f);
        Module.PrintText(Module.FontsMgr, 0u, text);
        // Base 0 names no font, so nothing is drawn; the same text drawn with the first font's
        // base lights pixels.
        Assert.Equal(0, Lit(10, 40, 40, 51));
        Module.glRasterPos2f(10f, 50f);
        Module.PrintText(Module.FontsMgr, bases[0], text);
        Assert.True(Lit(10, 40, 40, 51) > 0);
        Marshal.FreeHGlobal((IntPtr)text);

        // A second manager built on raw memory fills only slot 3; after DeleteFontsMgr, the list
        // name 96 past the last existing font's base is not a list.
        CFontsMgr* fonts = Module.InitFontsMgr((CFontsMgr*)Module.@new((uint)sizeof(CFontsMgr)));
        Module.BuildFont(fonts, 3, Module.GetDeviceContext(app), 16);
        Module.DeleteFontsMgr(fonts, 1u);
        Assert.Equal(0, glIsList(bases[3] + 96));
    }

    [Fact]
    public void PlaceholderBindsInBothArrays_AndAMissingFileIsReported()
    {
        uint plain = Module.GetTexture(Module.TextureMgr, 0), mipmapped = Module.GetMipmappedTexture(Module.TextureMgr, 0);
        Assert.True(plain != 0 && mipmapped != 0 && plain != mipmapped);
        Assert.True(glIsTexture(plain) == 1 && glIsTexture(mipmapped) == 1);
        // The texture manager starts with a pngInfo, and the placeholder is 16 pixels wide.
        Assert.Equal(16u, ((pngInfo*)Module.TextureMgr)->Width);
        int width;
        Module.glBindTexture(3553u, mipmapped);
        // Mip level 4 of a 16-wide texture is 1 wide: 16, 8, 4, 2, 1.
        glGetTexLevelParameteriv(3553u, 4, 0x1000u, &width);
        Assert.Equal(1, width);

        IntPtr missing = Marshal.StringToHGlobalAnsi("data/missing.png");
        // A file that can't be loaded makes LoadTexture return false and leaves slot 1's texture
        // name at 0.
        Assert.False(Module.LoadTexture(Module.TextureMgr, 1, (sbyte*)missing));
        Assert.Equal(0u, Module.GetTexture(Module.TextureMgr, 1));
        Marshal.FreeHGlobal(missing);
    }

    [Fact]
    public void KeyboardPollRewritesTheStateFromTheDevice()
    {
        // 30 and 48 are DIK_A and DIK_B; B is left over from before the poll.
        *(byte*)((nint)Module.Keyboard + 4 + 48) = 0x80;
        Xdotool("keydown a");
        // xdotool holds A down during this poll, and the release afterwards lets the later
        // PollKeyboard report A up. The keyboard and the input system report the same key states.
        Module.PollInput(Module.Input);
        Xdotool("keyup a");
        Assert.True(Module.IsKeyDown(Module.Keyboard, 30) && Module.IsKeyDown(Module.Input, 30));
        // B, set by hand before the poll, now reads up, so the poll rewrites the whole state from
        // the device.
        Assert.True(Module.IsKeyUp(Module.Keyboard, 48) && Module.IsKeyUp(Module.Input, 48));
        Assert.True(Module.PollKeyboard(Module.Keyboard));
        Assert.True(Module.IsKeyUp(Module.Input, 30));
    }

    [Fact]
    public void MousePollMovesTheCursor_WhichStaysOnTheHudScreen()
    {
        Xdotool("mousemove 100 100");
        Module.PollInput(Module.Input);
        // A relative move of 64 by 48 pixels with the left button pressed happens between the two
        // polls.
        Xdotool("mousemove_relative 64 48 mousedown 1");
        Module.PollInput(Module.Input);
        Xdotool("mouseup 1");
        float dx, dy;
        Module.GetMotion(Module.Mouse, &dx, &dy);
        // Motion is in pixels since the last poll.
        Assert.Equal((64f, 48f), (dx, dy));
        Assert.True(Module.IsButtonDown(Module.Input, 0) && Module.IsButtonDown(Module.Mouse, 0) && Module.IsButtonUp(Module.Input, 1));
        Module.UpdateInput(Module.Input);
        // UpdateInput scales the motion into HUD units: 64 × 133/640 = 13.3 across from 66.5, and
        // 48 × 100/480 = 10 down from 50.
        Assert.Equal(66.5f + 13.3f, *(float*)Module.Mouse, 3);
        Assert.Equal(60f, *(float*)((nint)Module.Mouse + 4), 3);

        Module.PollInput(Module.Input);
        Assert.True(Module.IsButtonUp(Module.Input, 0));
        *(float*)Module.Mouse = -5f;
        *(float*)((nint)Module.Mouse + 4) = 500f;
        Module.UpdateInput(Module.Input);
        // Out-of-range positions are clamped: x below 0 goes to 0, and y above 100 goes to 100.
        Assert.Equal((0f, 100f), (*(float*)Module.Mouse, *(float*)((nint)Module.Mouse + 4)));
        *(float*)Module.Mouse = 200f;
        *(float*)((nint)Module.Mouse + 4) = -3f;
        Module.UpdateInput(Module.Input);
        // x above 132 goes to 132, and y below 1 goes to 1.
        Assert.Equal((132f, 1f), (*(float*)Module.Mouse, *(float*)((nint)Module.Mouse + 4)));

        Module.glClear(16640u);
        Module.SetHudView(Module.Hud);
        Module.DrawCursor(Module.Input);
        // The cursor drawn at (132, 1) lights the top-right corner and nothing else.
        Assert.True(Lit(132, 0, 133, 1) > 0);
        Assert.Equal(0, Lit(0, 0, 130, 100));
    }

    [Fact]
    public void DrawGLSceneHoldsAFrameFor12Ms_AndUpdateFpsSamplesTheFrameCountEachSecond()
    {
        uint start = Module.GetTickCount();
        Module.DrawGLScene(app);
        // DrawGLScene takes at least 12 ms of ticks.
        Assert.True(Module.GetTickCount() - start >= 12u);

        *(float*)((nint)app + 28068) = Module.GetTickCount() * 0.001f - 2f;
        *(int*)((nint)app + 28072) = 4;
        Module.UpdateFps(app);
        Assert.Equal((5, 0), (*(int*)((nint)app + 28064), *(int*)((nint)app + 28072)));
        Module.UpdateFps(app);
        Assert.Equal((5, 1), (*(int*)((nint)app + 28064), *(int*)((nint)app + 28072)));
    }

    [Fact]
    public void GuidsCompareByAllSixteenBytes()
    {
        // The two GUIDs differ only in their last byte, so a zero result shows that byte was
        // compared.
        Guid a = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000"), b = a, c = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540001");
        Assert.Equal((1, 1), (Module.IsEqualGUID((_GUID*)&a, (_GUID*)&b), Module.GuidEquals((_GUID*)&a, (_GUID*)&b)));
        Assert.Equal((0, 0), (Module.IsEqualGUID((_GUID*)&a, (_GUID*)&c), Module.GuidEquals((_GUID*)&a, (_GUID*)&c)));
    }
}
