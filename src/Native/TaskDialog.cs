using System.Collections;
using System.Runtime.InteropServices;
namespace Launcher.Native;

#pragma warning disable 1591
/// <summary>
/// Sequential, packed, wide-string layout so an array of these matches the button entries
/// TaskDialogIndirect reads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
public struct TaskDialogButton
{
  /// <summary>
  /// Identifier of the button, returned by TaskDialogIndirect().
  /// </summary>
  public int ButtonID;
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

  /// <summary>
  /// IDs start at 101 for each call and follow enumeration order, so ["Play", "Quit"] gives 101 and
  /// 102; empty input gives an empty array.
  /// </summary>
  public static TaskDialogButton[] Cast(IEnumerable<string> buttons)
  {
    var id = 101;
    return buttons.Select(button => new TaskDialogButton
    {
      ButtonID = id++,
      ButtonText = button
    }).ToArray();
  }
}

/// <summary>
/// Constants carry the Win32 command identifiers (IDOK, IDCANCEL and so on) that a dialog can
/// return.
/// </summary>
public class TaskDialogResult
{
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

#pragma warning restore 1591
