using System.Runtime.InteropServices;
using System.Text;

namespace Launcher.Native;

/// <summary>
/// Win32 declarations that the launcher calls, with their Win32 signatures.
/// </summary>
public static class NativeInterop
{
  #region wintrust.dll

  public static readonly Guid WinTrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

  public static readonly nint InvalidHandleValue = -1;

  public enum WinVerifyTrustResult : uint
  {
    Success = 0
  }

  /// <summary>
  /// WINTRUST_FILE_INFO in unmanaged memory, freed on Dispose.
  /// </summary>
  public sealed class WinTrustFileInfo : IDisposable
  {
    [StructLayout(LayoutKind.Sequential)]
    private struct WINTRUST_FILE_INFO
    {
      public uint cbStruct;
      public nint pcwszFilePath;
      public nint hFile;
      public nint pgKnownSubject;
    }

    private readonly nint _filePath;

    internal nint Pointer { get; }

    public WinTrustFileInfo(string fileName)
    {
      _filePath = Marshal.StringToCoTaskMemUni(fileName);
      Pointer = Marshal.AllocCoTaskMem(Marshal.SizeOf<WINTRUST_FILE_INFO>());
      Marshal.StructureToPtr(new WINTRUST_FILE_INFO
      {
        cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
        pcwszFilePath = _filePath
      }, Pointer, false);
    }

    public void Dispose()
    {
      Marshal.FreeCoTaskMem(Pointer);
      Marshal.FreeCoTaskMem(_filePath);
    }
  }

  /// <summary>
  /// WINTRUST_DATA for one file, with no UI and no revocation check.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public sealed class WinTrustData
  {
    private uint cbStruct = (uint)Marshal.SizeOf<WinTrustData>();
    private nint pPolicyCallbackData;
    private nint pSIPClientData;
    private uint dwUIChoice = 2; // WTD_UI_NONE
    private uint fdwRevocationChecks; // WTD_REVOKE_NONE
    private uint dwUnionChoice = 1; // WTD_CHOICE_FILE
    private nint pFile;
    private uint dwStateAction; // WTD_STATEACTION_IGNORE
    private nint hWVTStateData;
    private nint pwszURLReference;
    private uint dwProvFlags;
    private uint dwUIContext;
    private nint pSignatureSettings;

    public WinTrustData(WinTrustFileInfo fileInfo)
    {
      pFile = fileInfo.Pointer;
    }
  }

  [DllImport("wintrust.dll", ExactSpelling = true)]
  public static extern WinVerifyTrustResult WinVerifyTrust(nint hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

  #endregion

  #region user32.dll

  public const int SM_CMONITORS = 80;

  public const int SPI_GETWORKAREA = 0x0030;

  [StructLayout(LayoutKind.Sequential)]
  public struct RECT
  {
    public int left;
    public int top;
    public int right;
    public int bottom;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct MONITORINFOEX
  {
    public int Size;
    public RECT MonitorRectangle;
    public RECT WorkingAreaRectangle;
    public int Flags;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public char[] Device;
  }

  [DllImport("user32.dll")]
  public static extern int GetSystemMetrics(int nIndex);

  [DllImport("user32.dll")]
  public static extern nint MonitorFromWindow(HandleRef hwnd, int dwFlags);

  [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool SystemParametersInfo(int uiAction, int uiParam, ref RECT pvParam, int fWinIni);

  [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", CharSet = CharSet.Unicode)]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool GetMonitorInfo(HandleRef hMonitor, ref MONITORINFOEX lpmi);

  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool IsWindow(nint hWnd);

  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool IsWindowEnabled(nint hWnd);

  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool IsWindowVisible(nint hWnd);

  [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
  public static extern int GetWindowLong(nint hWnd, int nIndex);

  [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
  public static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

  #endregion

  #region kernel32.dll

  [Flags]
  public enum ProcessAccessFlags : uint
  {
    QueryLimitedInformation = 0x00001000
  }

  [Flags]
  public enum Toolhelp32Flags : uint
  {
    SnapProcess = 0x00000002
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct ProcessEntry32
  {
    public int Size;
    public int Usage;
    public int ProcessId;
    public nint DefaultHeapId;
    public int ModuleId;
    public int Threads;
    public int ParentProcessId;
    public int PriorityClassBase;
    public int Flags;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string ExeFile;
  }

  [DllImport("kernel32.dll", SetLastError = true)]
  public static extern nint OpenProcess(ProcessAccessFlags dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

  [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode, SetLastError = true)]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool QueryFullProcessImageName(nint hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize);

  [DllImport("kernel32.dll", SetLastError = true)]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool CloseHandle(nint hObject);

  [DllImport("kernel32.dll", SetLastError = true)]
  public static extern nint CreateToolhelp32Snapshot(Toolhelp32Flags dwFlags, int th32ProcessID);

  [DllImport("kernel32.dll", EntryPoint = "Process32FirstW", CharSet = CharSet.Unicode, SetLastError = true)]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool Process32First(nint hSnapshot, ref ProcessEntry32 lppe);

  [DllImport("kernel32.dll", EntryPoint = "Process32NextW", CharSet = CharSet.Unicode, SetLastError = true)]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool Process32Next(nint hSnapshot, ref ProcessEntry32 lppe);

  #endregion
}
