/*
 * Wraps a native task dialog so callers can set its text as localization keys, show it over a WPF
 * owner window and route the pressed button to a per-button callback. Named dialogs are cached in
 * a static dictionary, so every request for one name shares a single instance and its settings,
 * while an unnamed request gets a fresh one each time. Freeze locks a named instance's settings,
 * and Silent lets a show call that passes silent answer by itself without opening a window. The
 * _isShown flag covers each native Show call and its callback, so a nested show of the same
 * instance returns at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Launcher.Native;
using Launcher.Tables;

namespace Launcher;

public class TaskDialogUtils {
	private const int ResultOk = TaskDialogResult.OK;
	private const int ResultCancel = TaskDialogResult.Cancel;
	private const int ResultRetry = TaskDialogResult.Retry;
	private const int ResultYes = TaskDialogResult.Yes;
	private const int ResultNo = TaskDialogResult.No;
	private const int ResultClose = TaskDialogResult.Close;

	/// <summary>
	/// Named instances keyed by name, filled by GetTaskDialog; nothing in this class removes an
	/// entry.
	/// </summary>
	private static readonly Dictionary<string, TaskDialogUtils> _taskDialogs = new Dictionary<string, TaskDialogUtils>();

	private readonly TaskDialog _taskDialog;
	/// <summary>
	/// True from just before the native Show call until the chosen callback has finished.
	/// </summary>
	private bool _isShown;
	/// <summary>
	/// Set only by Freeze and never cleared in this class.
	/// </summary>
	private bool _isFreeze;
	private bool _isSilentable;

	/// <summary>
	/// Each read returns the cached instance and re-applies its keys, buttons and icon, unless it
	/// is frozen, in which case Initialize leaves it as it is.
	/// </summary>
	public static TaskDialogUtils AskUpdateTaskDialog =>
		GetTaskDialog(BuildConstant.TaskDialogSpecifyNameAskUpdate).Initialize("#Message_Question_Update_Instruction", "#Message_Question_Update_Content", TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No, TaskDialog.IconInformation);

	/// <summary>
	/// A null name gives an uncached instance that Freeze cannot lock; any other name returns one
	/// shared instance, created on first use.
	/// </summary>
	public static TaskDialogUtils GetTaskDialog(string? name = null) {
		if(name == null)
			return new TaskDialogUtils(null);

		if(_taskDialogs.TryGetValue(name, out TaskDialogUtils taskDialog))
			return taskDialog;

		taskDialog = new TaskDialogUtils(name);
		_taskDialogs[name] = taskDialog;
		return taskDialog;
	}

	public string Name { get; }

	public bool IsShown => _isShown;

	public bool IsFreeze => _isFreeze;

	public bool IsSilentable {
		get => _isSilentable;
		set {
			ThrowIfFrozen();
			_isSilentable = value;
		}
	}

	/// <summary>
	/// The setter takes a localization key and stores its translated text, so the getter returns
	/// text, not the key; Content works the same way.
	/// </summary>
	public string MainInstruction {
		get => _taskDialog.MainInstruction;
		set {
			ThrowIfFrozen();
			_taskDialog.MainInstruction = Localize(value);
		}
	}

	public string Content {
		get => _taskDialog.Content;
		set {
			ThrowIfFrozen();
			_taskDialog.Content = Localize(value);
		}
	}

	public nint MainIcon {
		get => _taskDialog.MainIcon;
		set {
			ThrowIfFrozen();
			_taskDialog.MainIcon = value;
		}
	}

	public TaskDialogCommonButtonFlags Buttons {
		get => _taskDialog.CommonButtons;
		set {
			ThrowIfFrozen();
			_taskDialog.CommonButtons = value;
		}
	}

	private TaskDialogUtils(string name) {
		Name = name;
		_taskDialog = new TaskDialog { Title = Localize(BuildConstant.TaskDialogTitle) };
	}

	private static string Localize(string key) => LocalizationTable.Instance.Get(key);

	/// <summary>
	/// Guards the setters; Initialize and Silent check IsFreeze first and return quietly instead of
	/// throwing.
	/// </summary>
	private void ThrowIfFrozen() {
		if(_isFreeze)
			throw new InvalidOperationException();
	}

	/// <summary>
	/// With no owner given, falls back to the application's main window; an exception while reading
	/// it is swallowed and the owner stays null.
	/// </summary>
	private static Window ResolveOwner(Window owner) {
		if(owner == null && Application.Current != null) {
			try {
				owner = Application.Current.MainWindow;
			} catch {
			}
		}

		return owner;
	}

	/// <summary>
	/// The silent path runs only when the instance is silentable and silent is passed: with
	/// forceYes it answers Yes if there is a Yes button, without it No if there is a No button, and
	/// Close otherwise. For example, Yes and No buttons with forceYes false run noResult and return
	/// No without a window.
	/// </summary>
	public int ShowDialog(Window owner = null, Action<TaskDialogUtils> okResult = null, Action<TaskDialogUtils> cancelResult = null, Action<TaskDialogUtils> yesResult = null, Action<TaskDialogUtils> noResult = null, Action<TaskDialogUtils> retryResult = null, Action<TaskDialogUtils> closeResult = null, bool silent = false, bool forceYes = false) {
		// A call while this instance is open, even from inside its own callback, returns Close and
		// runs no callback.
		if(_isShown)
			return ResultClose;

		if(_isSilentable && silent) {
			if(forceYes) {
				if(Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes)) {
					yesResult?.Invoke(this);
					return ResultYes;
				}
			} else if(Buttons.HasFlag(TaskDialogCommonButtonFlags.No)) {
				noResult?.Invoke(this);
				return ResultNo;
			}

			closeResult?.Invoke(this);
			return ResultClose;
		}

		owner = ResolveOwner(owner);

		_isShown = true;
		TaskDialogResult result = _taskDialog.Show(owner);

		try {
			// A code outside these six runs no callback but is still returned.
			switch(result.Button) {
			case ResultOk:
				okResult?.Invoke(this);
				break;
			case ResultCancel:
				cancelResult?.Invoke(this);
				break;
			case ResultYes:
				yesResult?.Invoke(this);
				break;
			case ResultNo:
				noResult?.Invoke(this);
				break;
			case ResultRetry:
				retryResult?.Invoke(this);
				break;
			case ResultClose:
				closeResult?.Invoke(this);
				break;
			}
		} finally {
			_isShown = false;
		}

		return result.Button;
	}

	/// <summary>
	/// Same flow as ShowDialog; the native Show call still blocks, only the chosen callback is
	/// awaited, and IsShown stays true until its task completes.
	/// </summary>
	public async Task<int> ShowDialogAsync(Window owner = null, Func<TaskDialogUtils, Task> okResult = null, Func<TaskDialogUtils, Task> cancelResult = null, Func<TaskDialogUtils, Task> yesResult = null, Func<TaskDialogUtils, Task> noResult = null, Func<TaskDialogUtils, Task> retryResult = null, Func<TaskDialogUtils, Task> closeResult = null, bool silent = false, bool forceYes = false) {
		if(_isShown)
			return ResultClose;

		if(_isSilentable && silent) {
			if(forceYes) {
				if(Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes)) {
					if(yesResult != null)
						await yesResult(this);
					return ResultYes;
				}
			} else if(Buttons.HasFlag(TaskDialogCommonButtonFlags.No)) {
				if(noResult != null)
					await noResult(this);
				return ResultNo;
			}

			if(closeResult != null)
				await closeResult(this);
			return ResultClose;
		}

		owner = ResolveOwner(owner);

		_isShown = true;
		TaskDialogResult result = _taskDialog.Show(owner);

		Func<TaskDialogUtils, Task> callback = result.Button switch {
			ResultOk => okResult,
			ResultCancel => cancelResult,
			ResultYes => yesResult,
			ResultNo => noResult,
			ResultRetry => retryResult,
			ResultClose => closeResult,
			_ => null
		};

		try {
			if(callback != null)
				await callback(this);
		} finally {
			_isShown = false;
		}

		return result.Button;
	}

	/// <summary>
	/// Returns the chosen callback's value, or defaultResult when that callback is null or the code
	/// is unknown; a call while already shown returns default(T), not defaultResult.
	/// </summary>
	public T ShowDialog<T>(Window owner = null, Func<TaskDialogUtils, T> okResult = null, Func<TaskDialogUtils, T> cancelResult = null, Func<TaskDialogUtils, T> yesResult = null, Func<TaskDialogUtils, T> noResult = null, Func<TaskDialogUtils, T> retryResult = null, Func<TaskDialogUtils, T> closeResult = null, T defaultResult = default, bool silent = false, bool forceYes = false) {
		if(_isShown)
			return default;

		if(_isSilentable && silent) {
			if(forceYes) {
				if(Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
					return yesResult != null ? yesResult(this) : defaultResult;
			} else if(Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
				return noResult != null ? noResult(this) : defaultResult;

			return closeResult != null ? closeResult(this) : defaultResult;
		}

		owner = ResolveOwner(owner);

		_isShown = true;
		TaskDialogResult result = _taskDialog.Show(owner);

		try {
			Func<TaskDialogUtils, T> callback;

			switch(result.Button) {
			case ResultOk:
				callback = okResult;
				break;
			case ResultCancel:
				callback = cancelResult;
				break;
			case ResultYes:
				callback = yesResult;
				break;
			case ResultNo:
				callback = noResult;
				break;
			case ResultRetry:
				callback = retryResult;
				break;
			case ResultClose:
				callback = closeResult;
				break;
			default:
				return defaultResult;
			}

			return callback != null ? callback(this) : defaultResult;
		} finally {
			_isShown = false;
		}
	}

	/// <summary>
	/// Async form of the generic ShowDialog with the same choices and fallbacks; Show still runs
	/// synchronously.
	/// </summary>
	public async Task<T> ShowDialogAsync<T>(Window owner = null, Func<TaskDialogUtils, Task<T>> okResult = null, Func<TaskDialogUtils, Task<T>> cancelResult = null, Func<TaskDialogUtils, Task<T>> yesResult = null, Func<TaskDialogUtils, Task<T>> noResult = null, Func<TaskDialogUtils, Task<T>> retryResult = null, Func<TaskDialogUtils, Task<T>> closeResult = null, T defaultResult = default, bool silent = false, bool forceYes = false) {
		if(_isShown)
			return default;

		if(_isSilentable && silent) {
			if(forceYes) {
				if(Buttons.HasFlag(TaskDialogCommonButtonFlags.Yes))
					return yesResult != null ? await yesResult(this) : defaultResult;
			} else if(Buttons.HasFlag(TaskDialogCommonButtonFlags.No))
				return noResult != null ? await noResult(this) : defaultResult;

			return closeResult != null ? await closeResult(this) : defaultResult;
		}

		owner = ResolveOwner(owner);

		_isShown = true;
		TaskDialogResult result = _taskDialog.Show(owner);

		try {
			Func<TaskDialogUtils, Task<T>> callback;

			switch(result.Button) {
			case ResultOk:
				callback = okResult;
				break;
			case ResultCancel:
				callback = cancelResult;
				break;
			case ResultYes:
				callback = yesResult;
				break;
			case ResultNo:
				callback = noResult;
				break;
			case ResultRetry:
				callback = retryResult;
				break;
			case ResultClose:
				callback = closeResult;
				break;
			default:
				return defaultResult;
			}

			return callback != null ? await callback(this) : defaultResult;
		} finally {
			_isShown = false;
		}
	}

	/// <summary>
	/// Has no effect on unnamed instances; after it, the setters throw InvalidOperationException.
	/// </summary>
	public void Freeze() {
		if(Name == null)
			return;

		_isFreeze = true;
	}

	/// <summary>
	/// Strings pass through the setters, so both are localization keys; a frozen instance is
	/// returned unchanged.
	/// </summary>
	public TaskDialogUtils Initialize(string mainInstruction, string content, TaskDialogCommonButtonFlags buttons, nint mainIcon) {
		if(IsFreeze)
			return this;

		MainInstruction = mainInstruction;
		Content = content;
		Buttons = buttons;
		MainIcon = mainIcon;
		return this;
	}

	public TaskDialogUtils Initialize(string mainInstruction, string content, TaskDialogCommonButtonFlags buttons = TaskDialogCommonButtonFlags.OK) {
		return Initialize(mainInstruction, content, buttons, IntPtr.Zero);
	}

	/// <summary>
	/// Enables the silent path of the show methods; ignored once frozen.
	/// </summary>
	public TaskDialogUtils Silent() {
		if(IsFreeze)
			return this;

		_isSilentable = true;
		return this;
	}
}
