using System.ComponentModel;
using System.Diagnostics;

namespace BradaVan;

public static class ProcessHelper
{
	/// <summary>
	/// Starts a program with admin rights: through the elevation prompt on Windows, elsewhere only
	/// when this process already has them.
	/// </summary>
	/// <exception cref="Win32Exception">The rights could not be had.</exception>
	public static Process? StartAsAdmin(string path, string arguments)
	{
		ProcessStartInfo info = new(path, arguments);
		if (OperatingSystem.IsWindows())
		{
			info.UseShellExecute = true;
			info.Verb = "runas";
		}
		else if (!Platform.IsAdmin)
		{
			throw new Win32Exception("Admin rights are required to start " + path);
		}
		return Process.Start(info);
	}
}
