/*
 * Lists the actions an installer can perform on an existing installation.
 */
namespace BradaVan.Install;

public enum InstallerAction {
    Uninstall, Update, Repair, Modify
}
