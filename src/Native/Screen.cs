/*
 * Resolves which monitor a window is on and reports that monitor's working area through Win32
 * calls. Each instance caches its rectangle and tags it with a static counter that is bumped
 * whenever desktop settings change, so one change invalidates the caches of all instances. The
 * counter's event subscription is attached lazily on its first read.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;
using Rectangle = System.Drawing.Rectangle;

namespace Launcher.Native;

public class Screen
{
  #region Properties

  /// <summary>
  /// Used as the handle when the monitor-count metric is zero, and checked in WorkingArea to take
  /// the system work-area path.
  /// </summary>
  private const nint PrimaryMonitor = unchecked((int)0xBAADF00D);
  private const int MonitorDefaultToPrimary = 1;

  private readonly nint _monitorHandle;
  private Rectangle _workingArea;

  private static bool IsMultiMonitorSupport => NativeInterop.GetSystemMetrics(NativeInterop.SM_CMONITORS) != 0;

  private static readonly object SyncLock = new object();
  private int _currentDesktopChangedCount = -1;
  private static int _desktopChangedCount = -1;

  #endregion

  private Screen(nint monitorHandle)
  {
    _monitorHandle = monitorHandle;
  }

  #region Methods

  private static int DesktopChangedCount
  {
    get
    {
      if (_desktopChangedCount != -1)
        return _desktopChangedCount;

      lock (SyncLock)
      {
        // Checked again under the lock so the UserPreferenceChanged handler is attached only once.
        if (_desktopChangedCount != -1)
          return _desktopChangedCount;

        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        _desktopChangedCount = 0;
      }

      return _desktopChangedCount;
    }
  }

  private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
  {
    if (e.Category != UserPreferenceCategory.Desktop)
      return;

    Interlocked.Increment(ref _desktopChangedCount);
  }

  public static Screen FromWindow(Window window)
  {
    var hwnd = new WindowInteropHelper(window).Handle;
    return FromHandle(hwnd);
  }

  public static Screen FromHandle(nint windowHandle)
  {
    if (!IsMultiMonitorSupport)
    {
      return new Screen(
        PrimaryMonitor
      );
    }

    return new Screen(NativeInterop.MonitorFromWindow(new HandleRef(null, windowHandle),
      MonitorDefaultToPrimary));
  }

  public Rectangle WorkingArea
  {
    get
    {
      // The instance starts at -1 and the static counter reads 0 after its first read, so the
      // first access always computes; later reads recompute only after a Desktop preference
      // change.
      if (_currentDesktopChangedCount == DesktopChangedCount)
        return _workingArea;

      Interlocked.Exchange(ref _currentDesktopChangedCount, DesktopChangedCount);

      if (!IsMultiMonitorSupport || _monitorHandle == PrimaryMonitor)
      {
        var r = new NativeInterop.RECT();
        NativeInterop.SystemParametersInfo(NativeInterop.SPI_GETWORKAREA, 0, ref r, 0);

        // RECT holds edges, so e.g. left 0, right 1920, top 0, bottom 1040 gives width 1920 and
        // height 1040.
        _workingArea = new Rectangle(r.left, r.top, r.right - r.left, r.bottom - r.top);
        return _workingArea;
      }

      // Size must be set before GetMonitorInfo so the native side knows which structure it
      // received.
      var info = new NativeInterop.MONITORINFOEX
      {
        Size = Marshal.SizeOf(typeof(NativeInterop.MONITORINFOEX)),
        Device = new char[32]
      };

      NativeInterop.GetMonitorInfo(new HandleRef(null, _monitorHandle), ref info);

      _workingArea = new Rectangle(info.WorkingAreaRectangle.left,
        info.WorkingAreaRectangle.top,
        info.WorkingAreaRectangle.right - info.WorkingAreaRectangle.left,
        info.WorkingAreaRectangle.bottom - info.WorkingAreaRectangle.top);

      return _workingArea;
    }
  }

  #endregion
}
