/*
 * Wraps the comctl32 TaskDialogIndirect call: a TaskDialog's title, texts, icon and common-button
 * flags are copied into a packed TASKDIALOGCONFIG, the call blocks until the dialog closes, and
 * the chosen button, radio button and verification state come back as a TaskDialogResult.
 * TaskDialogButton pairs labels with custom button ids.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
namespace Launcher.Native;

#pragma warning disable 1591
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
public struct TaskDialogButton
{
  /// <summary>
  /// Identifier of the button, returned by TaskDialogIndirect().
  /// </summary>
  public int ButtonID;
  /// <summary>
  /// Marshalled as a pointer to a UTF-16 string because of the struct's CharSet.
  /// </summary>
  public string ButtonText;

  public TaskDialogButton(int buttonId, string buttonText)
  {
    ButtonID = buttonId;
    ButtonText = buttonText;
  }

  public override string ToString()
  {
    return $"{{Id: {ButtonID}, Text: {ButtonText}}}";
  }

  public static TaskDialogButton[] Cast(IEnumerable<string> buttons)
  {
    // Ids start at 101, above the common ids in TaskDialogResult, and rise in input order, so
    // ["Open", "Skip"] becomes 101 and 102; ToArray runs the lambda once, fixing the ids.
    var id = 101;
    return buttons.Select(button => new TaskDialogButton
    {
      ButtonID = id++,
      ButtonText = button
    }).ToArray();
  }
}

public class TaskDialogResult
{
  /// <summary>
  /// Match the Win32 ID* values returned in pnButton for common buttons; they differ from the
  /// TaskDialogCommonButtonFlags bits, e.g. Cancel is 2 here but 0x0008 as a flag.
  /// </summary>
  public const int OK = 1;
  public const int Yes = 6;
  public const int No = 7;
  public const int Cancel = 2;
  public const int Retry = 4;
  public const int Close = 8;
  public const int Help = 9;
  public const int Abort = 3;

  public int Button { get; init; }
  public int RadioButton { get; init; }
  public bool Verification { get; init; }

  internal TaskDialogResult(int button, int radioButton, bool verification)
  {
    Button = button;
    RadioButton = radioButton;
    Verification = verification;
  }

  public override string ToString()
  {
    return $"{{Button: {Button}, Radio Button: {RadioButton}, Verification: {Verification}}}";
  }
}

/// <summary>
/// The TDCBF_* common button flags.
/// </summary>
[Flags]
public enum TaskDialogCommonButtonFlags
{
  /// <summary>
  /// Bits combine with |, e.g. Yes | No is 0x0006 and shows both buttons.
  /// </summary>
  OK = 0x0001,
  Yes = 0x0002,
  No = 0x0004,
  Cancel = 0x0008,
  Retry = 0x0010,
  Close = 0x0020
}

/// <summary>
/// One TaskDialogIndirect call with common buttons and a system icon; constructing it makes no
/// native call.
/// </summary>
public class TaskDialog
{
  /// <summary>
  /// The TD_*_ICON resource ids, MAKEINTRESOURCEW(-1), (-2) and (-3).
  /// </summary>
  public const nint IconWarning = 0xFFFF;
  public const nint IconError = 0xFFFE;
  public const nint IconInformation = 0xFFFD;

  public string Title { get; set; } = string.Empty;
  public string MainInstruction { get; set; } = string.Empty;
  public string Content { get; set; } = string.Empty;
  public nint MainIcon { get; set; }
  public TaskDialogCommonButtonFlags CommonButtons { get; set; }

  public TaskDialogResult Show(Window? owner)
  {
    // Fields not set stay zero or null, so the dialog has no custom buttons, radios, footer,
    // callback or flags, and its width is chosen by the system.
    var config = new TASKDIALOGCONFIG
    {
      cbSize = (uint)Marshal.SizeOf<TASKDIALOGCONFIG>(),
      hwndParent = owner != null ? new WindowInteropHelper(owner).Handle : 0,
      dwCommonButtons = CommonButtons,
      pszWindowTitle = Title,
      hMainIcon = MainIcon,
      pszMainInstruction = MainInstruction,
      pszContent = Content
    };

    // Throws for a failing HRESULT before the out values are used.
    Marshal.ThrowExceptionForHR(TaskDialogIndirect(ref config, out var button, out var radioButton, out var verification));
    return new TaskDialogResult(button, radioButton, verification);
  }

  /// <summary>
  /// Field order and types must match the native structure exactly, since comctl32 reads cbSize and
  /// the field offsets; Pack = 1 keeps the fields unpadded.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
  private struct TASKDIALOGCONFIG
  {
    public uint cbSize;
    public nint hwndParent;
    public nint hInstance;
    public int dwFlags;
    public TaskDialogCommonButtonFlags dwCommonButtons;
    public string pszWindowTitle;
    public nint hMainIcon;
    public string pszMainInstruction;
    public string pszContent;
    public uint cButtons;
    public nint pButtons;
    public int nDefaultButton;
    public uint cRadioButtons;
    public nint pRadioButtons;
    public int nDefaultRadioButton;
    public string? pszVerificationText;
    public string? pszExpandedInformation;
    public string? pszExpandedControlText;
    public string? pszCollapsedControlText;
    public nint hFooterIcon;
    public string? pszFooter;
    public nint pfCallback;
    public nint lpCallbackData;
    public uint cxWidth;
  }

  [DllImport("comctl32.dll", ExactSpelling = true)]
  private static extern int TaskDialogIndirect(ref TASKDIALOGCONFIG pTaskConfig, out int pnButton, out int pnRadioButton, [MarshalAs(UnmanagedType.Bool)] out bool pfVerificationFlagChecked);
}

#pragma warning restore 1591
