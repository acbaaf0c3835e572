using System.Windows;
using System.Windows.Interop;
using BradaVan.Threading.Tasks;

namespace BradaVan.Windows.WPF.Dialogs;

/// <summary>A window that can parent a dialog.</summary>
public interface IWindow {
	/// <summary>Gets the Windows handle (HWND) of the window.</summary>
	IntPtr Handle { get; }
}

/// <summary>A dialog that returns a result of type T.</summary>
public interface IDialog<T> {
	/// <summary>Gets or sets the parent window of the dialog.</summary>
	IWindow Parent { get; set; }

	/// <summary>Shows the dialog over its parent and returns the result once closed.</summary>
	T Show();

	/// <summary>Shows the dialog over the given parent.</summary>
	T Show(IWindow parent);
}

/// <summary>An <see cref="IWindow" /> over a WPF window.</summary>
public class WPFWindow : IWindow {
	public Window Window { get; }

	public WPFWindow(Window window) {
		Window = window;
	}

	public IntPtr Handle => new WindowInteropHelper(Window).Handle;
}

public enum DialogStandardResult { None, OK, Yes, No, Cancel, Abort, Retry }

/// <summary>One bit per button; a dialog shows a button for each value set.</summary>
[Flags]
public enum DialogButtons { None = 0, OK = 1, Yes = 2, No = 4, Cancel = 8, Abort = 16, Retry = 32 }

public enum DialogIcon { Empty, Info, Information, Warning, Error, Critical, Shield }

/// <summary>The option chosen in a complex dialog (null when it was closed otherwise) and its check box.</summary>
public class DialogResult {
	public string? SelectedOption { get; }
	public bool CheckBoxChecked { get; }

	public DialogResult(string? selectedOption, bool checkBoxChecked) {
		SelectedOption = selectedOption;
		CheckBoxChecked = checkBoxChecked;
	}
}

/// <summary>An option of a complex dialog, known by its name.</summary>
public abstract class DialogOption {
	public string Name { get; set; }

	protected DialogOption(string name) {
		Name = name;
	}
}

public class DialogButton : DialogOption {
	public bool UseElevationIcon { get; set; }

	public DialogButton(string name, bool useElevationIcon = false) : base(name) {
		UseElevationIcon = useElevationIcon;
	}
}

/// <summary>A command link: a name with a line of information under it.</summary>
public class DialogCommand : DialogOption {
	public string Info { get; set; }
	public bool UseElevationIcon { get; set; }

	public DialogCommand(string name, string info = "", bool useElevationIcon = false) : base(name) {
		Info = info;
		UseElevationIcon = useElevationIcon;
	}
}

/// <summary>The texts, details and check box that every standard dialog carries.</summary>
public interface ITextDialog {
	string Caption { get; set; }
	string Title { get; set; }
	string Text { get; set; }
	string Details { get; set; }
	bool DetailsExpanded { get; set; }
	string DetailsExpandedText { get; set; }
	string DetailsCollapsedText { get; set; }
	string CheckBoxText { get; set; }
	bool CheckBoxChecked { get; set; }
	DialogIcon Icon { get; set; }
}

public interface IMessageDialog : IDialog<DialogStandardResult>, ITextDialog {
	DialogButtons Buttons { get; set; }
}

public interface IComplexDialog : IDialog<DialogResult>, ITextDialog {
	void AddOption(DialogOption option, bool localize);
}

/// <summary>A dialog that shows the progress of a work, with buttons whose clicks go to <see cref="ButtonClicked" />.</summary>
public interface IWorkDialog : IDialog<int>, ITextDialog {
	DialogButtons Buttons { get; set; }
	ProgressState ProgressState { get; set; }
	int ProgressMaximum { get; set; }
	int Progress { get; set; }
	string Description { get; set; }
	/// <summary>Called with a button's name; returning false keeps the button enabled.</summary>
	Func<string, bool> ButtonClicked { get; set; }
	int StopCode { get; set; }
	void AddButton(DialogButton button, bool localize);
	void InitProgressBar();
}
