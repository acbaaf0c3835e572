/*
 * Defines abstract dialog bases that bind ModernDialog to boolean, standard, complex, string and
 * integer result types; only the boolean base supplies a Show, and two bases share the int result.
 */
using System;
using System.Windows;

using BradaVan.Windows.WPF.Dialogs;
using MahApps.Metro.Controls;

namespace BradaVan.Windows.WPF.Modern.Dialogs.Base;

/// <summary>
/// Boolean dialog base (modern WPF)
/// </summary>
public abstract class ModernDialogBase : ModernDialog<bool> {
    /// <inheritdoc></inheritdoc>
    public override bool Show() {
        // The window's own result is discarded, so Show yields true however the dialog was closed.
        ShowDialog();
        return true;
    }
}

public abstract class ModernStandardDialogBase : ModernDialog<DialogStandardResult> { }

public abstract class ModernComplexDialogBase : ModernDialog<DialogResult> { }

public abstract class ModernStringDialogBase : ModernDialog<string> { }

public abstract class ModernIntDialogBase : ModernDialog<int> { }

public abstract class ModernWorkDialogBase : ModernDialog<int> { }
