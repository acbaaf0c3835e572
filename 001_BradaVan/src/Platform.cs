using System.Security.Principal;
using BradaVan.Linux;

namespace BradaVan;

/// <summary>
/// The system's folders and rights that an app depends on.
/// </summary>
public static class Platform
{
	public static string UserDocumentsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);

	public static string CommonDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify);

	public static string UserDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

	/// <summary>
	/// Whether the process runs with admin rights (the effective user is root outside Windows).
	/// </summary>
	public static bool IsAdmin => OperatingSystem.IsWindows()
		? new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
		: SysCall.GetEUID() == 0;

	/// <summary>
	/// The file name of the installer in an app's install directory.
	/// </summary>
	public static string InstallerName => OperatingSystem.IsWindows() ? "Installer.exe" : "Installer";
}
