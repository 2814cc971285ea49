namespace Launcher;

using System.Collections.Generic;
using Launcher.Tables;
using System.Threading.Tasks;
using Launcher.Native;

/// <summary>
/// Wraps a native task dialog with localized text, optional unattended answers and re-entry
/// protection; named instances are cached and shared, unnamed ones are new on each call.
/// </summary>
public class TaskDialogUtils
{
    private readonly TaskDialog _taskDialog;

    private bool _isShown;
    private bool _isFreeze;
    private bool _isSilentable;

    /// <summary>
    /// Static and unsynchronized, so named lookups are meant to be made from a single thread.
    /// </summary>
    private static readonly Dictionary<string, TaskDialogUtils> _taskDialogs = new();

    /// <summary>
    /// Each access reinitializes the shared "AskUpdate" instance unless it has been frozen, in
    /// which case its existing text and buttons stay.
    /// </summary>
    public static TaskDialogUtils AskUpdateTaskDialog => GetTaskDialog("AskUpdate").Initialize("#Message_Question_Update_Instruction", "#Message_Question_Update_Content", TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No, TaskDialog.IconInformation);
    public string? Name { get; }
    public bool IsShown => _isShown;
    public bool IsFreeze => _isFreeze;

    /// <summary>
    /// Only when this is set does the silent argument of ShowDialog take effect; a frozen instance
    /// rejects changes with InvalidOperationException.
    /// </summary>
    public bool IsSilentable
    {
        get => _isSilentable;
        set
        {
            if (_isFreeze)
            {
                throw new InvalidOperationException();
            }

            _isSilentable = value;
        }
    }

    public string MainInstruction
    {
        get => _taskDialog.MainInstruction;
        set
        {
            if (_isFreeze)
            {
                throw new InvalidOperationException();
            }

            // Stores the localized text for the key, not the key, so the getter returns the
            // translated string.
            _taskDialog.MainInstruction = LocalizationTable.Instance.Get(value);
        }
    }

    public string Content
    {
        get => _taskDialog.Content;
        set
        {
            if (_isFreeze)
            {
                throw new InvalidOperationException();
            }

            // Like MainInstruction, the value is a localization key and is stored translated;
            // preformatted text also goes through Get.
            _taskDialog.Content = LocalizationTable.Instance.Get(value);
        }
    }

    public IntPtr MainIcon
    {
        get => _taskDialog.MainIcon;
        set
        {
            if (_isFreeze)
            {
                throw new InvalidOperationException();
            }

            _taskDialog.MainIcon = value;
        }
    }

    public TaskDialogCommonButtonFlags Buttons
    {
        get => _taskDialog.CommonButtons;
        set
        {
            if (_isFreeze)
            {
                throw new InvalidOperationException();
            }

            _taskDialog.CommonButtons = value;
        }
    }

    private TaskDialogUtils(string? name)
    {
        Name = name;
        // The title is localized at construction and never changed afterwards.
        _taskDialog = new()
        {
            Title = LocalizationTable.Instance.Get("Moonlight Sculptor"),
        };
    }

    /// <summary>
    /// A null name always gives a fresh instance, which Freeze leaves editable; a given name always
    /// returns the same cached instance.
    /// </summary>
    public static TaskDialogUtils GetTaskDialog(string? name = null)
    {
        if (name == null)
        {
            return new(null);
        }

        if (_taskDialogs.TryGetValue(name, out var result))
        {
            return result;
        }

        var taskDialog = new TaskDialogUtils(name);

        _taskDialogs[name] = taskDialog;

        return taskDialog;
    }

    /// <returns>
    /// <see cref="TaskDialogResult"/> 
    /// </returns>
    public int ShowDialog(System.Windows.Window? owner = null, Action<TaskDialogUtils>? okResult = null, Action<TaskDialogUtils>? cancelResult = null, Action<TaskDialogUtils>? yesResult = null, Action<TaskDialogUtils>? noResult = null, Action<TaskDialogUtils>? retryResult = null, Action<TaskDialogUtils>? closeResult = null, bool silent = false, bool forceYes = false)
    {
        // A dialog already on screen is not shown twice; the second caller gets Close and no
        // callback runs.
        if (_isShown)
        {
            return (int)TaskDialogResult.Close;
        }

        // Unattended answer: ForceYes picks Yes when offered, else No when offered; if the chosen
        // button is absent, e.g. an OK-only dialog, the result is Close and closeResult runs.
        if (_isSilentable && silent)
        {
            if (forceYes)
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
                {
                    yesResult?.Invoke(this);

                    return (int)TaskDialogResult.Yes;
                }
            }
            else
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
                {
                    noResult?.Invoke(this);

                    return (int)TaskDialogResult.No;
                }
            }

            closeResult?.Invoke(this);

            return (int)TaskDialogResult.Close;
        }

        // Defaults the owner to the main window so the dialog is modal to it; a failure reading
        // MainWindow is ignored and the dialog opens unowned.
        if (owner == null && System.Windows.Application.Current != null)
        {
            try
            {
                owner = System.Windows.Application.Current.MainWindow;
            }
            catch
            {
            }
        }

        // Set just before Show, because Show blocks and the flag guards re-entry during that time;
        // here it is not reset if a callback throws.
        _isShown = true;

        var result = _taskDialog.Show(owner);
        
        switch (result.Button)
        {
            case TaskDialogResult.Ok:
                okResult?.Invoke(this);
                break;

            case TaskDialogResult.Cancel:
                cancelResult?.Invoke(this);
                break;

            case TaskDialogResult.Yes:
                yesResult?.Invoke(this);
                break;

            case TaskDialogResult.No:
                noResult?.Invoke(this);
                break;

            case TaskDialogResult.Retry:
                retryResult?.Invoke(this);
                break;

            case TaskDialogResult.Close:
                closeResult?.Invoke(this);
                break;
        }

        _isShown = false;

        // Returns the raw button value even if no callback handled it.
        return result.Button;
    }

    /// <summary>
    /// Same rules as ShowDialog, but awaits each callback; _isShown stays true through the awaited
    /// callback, so a second show of this instance during that time returns Close.
    /// </summary>
    public async Task<int> ShowDialogAsync(System.Windows.Window? owner = null, Func<TaskDialogUtils, Task>? okResult = null, Func<TaskDialogUtils, Task>? cancelResult = null, Func<TaskDialogUtils, Task>? yesResult = null, Func<TaskDialogUtils, Task>? noResult = null, Func<TaskDialogUtils, Task>? retryResult = null, Func<TaskDialogUtils, Task>? closeResult = null, bool silent = false, bool forceYes = false)
    {
        if (_isShown)
        {
            return (int)TaskDialogResult.Close;
        }

        if (_isSilentable && silent)
        {
            if (forceYes)
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
                {
                    if (yesResult != null)
                    {
                        await yesResult(this);
                    }

                    return (int)TaskDialogResult.Yes;
                }
            }
            else
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
                {
                    if (noResult != null)
                    {
                        await noResult(this);
                    }

                    return (int)TaskDialogResult.No;
                }
            }

            if (closeResult != null)
            {
                await closeResult(this);
            }

            return (int)TaskDialogResult.Close;
        }

        if (owner == null && System.Windows.Application.Current != null)
        {
            try
            {
                owner = System.Windows.Application.Current.MainWindow;
            }
            catch
            {
            }
        }

        _isShown = true;

        var result = _taskDialog.Show(owner);

        switch (result.Button)
        {
            case TaskDialogResult.Ok:
                if (okResult != null)
                {
                    await okResult(this);
                }

                break;

            case TaskDialogResult.Cancel:
                if (cancelResult != null)
                {
                    await cancelResult(this);
                }

                break;

            case TaskDialogResult.Yes:
                if (yesResult != null)
                {
                    await yesResult(this);
                }

                break;

            case TaskDialogResult.No:
                if (noResult != null)
                {
                    await noResult(this);
                }

                break;

            case TaskDialogResult.Retry:
                if (retryResult != null)
                {
                    await retryResult(this);
                }

                break;

            case TaskDialogResult.Close:
                if (closeResult != null)
                {
                    await closeResult(this);
                }

                break;
        }

        _isShown = false;

        return result.Button;
    }

    /// <summary>
    /// Returns the chosen callback's value; defaultResult when that callback is null or the button
    /// is unmatched, and default(T), not defaultResult, when the dialog is already shown.
    /// </summary>
    public T? ShowDialog<T>(System.Windows.Window? owner = null, Func<TaskDialogUtils, T?>? okResult = null, Func<TaskDialogUtils, T?>? cancelResult = null, Func<TaskDialogUtils, T?>? yesResult = null, Func<TaskDialogUtils, T?>? noResult = null, Func<TaskDialogUtils, T?>? retryResult = null, Func<TaskDialogUtils, T?>? closeResult = null, T? defaultResult = default, bool silent = false, bool forceYes = false)
    {
        if (_isShown)
        {
            return default;
        }

        if (_isSilentable && silent)
        {
            if (forceYes)
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
                {
                    return yesResult != null ? yesResult(this) : defaultResult;
                }
            }
            else
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
                {
                    return noResult != null ? noResult(this) : defaultResult;
                }
            }

            return closeResult != null ? closeResult(this) : defaultResult;
        }

        if (owner == null && System.Windows.Application.Current != null)
        {
            try
            {
                owner = System.Windows.Application.Current.MainWindow;
            }
            catch
            {
            }
        }

        _isShown = true;
        var result = _taskDialog.Show(owner);

        // The finally block clears _isShown even when a callback throws, unlike the non-generic
        // overloads.
        try
        {
            switch (result.Button)
            {
                case TaskDialogResult.Ok:
                    return okResult != null ? okResult(this) : defaultResult;

                case TaskDialogResult.Cancel:
                    return cancelResult != null ? cancelResult(this) : defaultResult;

                case TaskDialogResult.Yes:
                    return yesResult != null ? yesResult(this) : defaultResult;

                case TaskDialogResult.No:
                    return noResult != null ? noResult(this) : defaultResult;

                case TaskDialogResult.Retry:
                    return retryResult != null ? retryResult(this) : defaultResult;

                case TaskDialogResult.Close:
                    return closeResult != null ? closeResult(this) : defaultResult;
            }
        }
        finally
        {
            _isShown = false;
        }

        return defaultResult;
    }

    /// <summary>
    /// Async form of ShowDialog&lt;T&gt;; _isShown is cleared only after the awaited callback
    /// finishes, so nested dialogs must use a different instance.
    /// </summary>
    public async Task<T?> ShowDialogAsync<T>(System.Windows.Window? owner = null, Func<TaskDialogUtils, Task<T?>>? okResult = null, Func<TaskDialogUtils, Task<T?>>? cancelResult = null, Func<TaskDialogUtils, Task<T?>>? yesResult = null, Func<TaskDialogUtils, Task<T?>>? noResult = null, Func<TaskDialogUtils, Task<T?>>? retryResult = null, Func<TaskDialogUtils, Task<T?>>? closeResult = null, T? defaultResult = default, bool silent = false, bool forceYes = false)
    {
        if (_isShown)
        {
            return default;
        }

        if (_isSilentable && silent)
        {
            if (forceYes)
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
                {
                    return yesResult != null ? await yesResult(this) : defaultResult;
                }
            }
            else
            {
                if (Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
                {
                    return noResult != null ? await noResult(this) : defaultResult;
                }
            }

            return closeResult != null ? await closeResult(this) : defaultResult;
        }

        if (owner == null && System.Windows.Application.Current != null)
        {
            try
            {
                owner = System.Windows.Application.Current.MainWindow;
            }
            catch
            {
            }
        }

        _isShown = true;
        var result = _taskDialog.Show(owner);

        try
        {
            switch (result.Button)
            {
                case TaskDialogResult.Ok:
                    return okResult != null ? await okResult(this) : defaultResult;

                case TaskDialogResult.Cancel:
                    return cancelResult != null ? await cancelResult(this) : defaultResult;

                case TaskDialogResult.Yes:
                    return yesResult != null ? await yesResult(this) : defaultResult;

                case TaskDialogResult.No:
                    return noResult != null ? await noResult(this) : defaultResult;

                case TaskDialogResult.Retry:
                    return retryResult != null ? await retryResult(this) : defaultResult;

                case TaskDialogResult.Close:
                    return closeResult != null ? await closeResult(this) : defaultResult;
            }
        }
        finally
        {
            _isShown = false;
        }

        return defaultResult;
    }

    /// <summary>
    /// Only named, cached instances can be frozen, so later Initialize and Silent calls leave their
    /// content as it is; unnamed ones ignore this.
    /// </summary>
    public void Freeze()
    {
        if (Name == null)
        {
            return;
        }

        _isFreeze = true;
    }

    /// <summary>
    /// A frozen instance is returned as is instead of throwing, so chained calls keep their frozen
    /// text, buttons and icon.
    /// </summary>
    public TaskDialogUtils Initialize(string mainInstruction, string content, TaskDialogCommonButtonFlags buttons, IntPtr mainIcon)
    {
        if (IsFreeze)
        {
            return this;
        }

        MainInstruction = mainInstruction;
        Content = content;
        Buttons = buttons;
        MainIcon = mainIcon;

        return this;
    }

    /// <summary>
    /// IntPtr.Zero is passed as the icon, which the dialog treats as no main icon.
    /// </summary>
    public TaskDialogUtils Initialize(string mainInstruction, string content, TaskDialogCommonButtonFlags buttons = TaskDialogCommonButtonFlags.OK)
    {
        return Initialize(mainInstruction, content, buttons, IntPtr.Zero);
    }

    /// <summary>
    /// Opt-in to unattended answers; once set, nothing in this class clears it, so it stays on a
    /// cached instance.
    /// </summary>
    public TaskDialogUtils Silent()
    {
        if (IsFreeze)
        {
            return this;
        }

        _isSilentable = true;

        return this;
    }
}
