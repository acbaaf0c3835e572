// Runs the HDS and RMS stand-in server on this machine: dotnet run -- [port] [token] [rms root folder]
using BradaVan.Stubs;

int port = args.Length > 0 ? int.Parse(args[0]) : 8480;
string token = args.Length > 1 ? args[1] : "token";
string root = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "rms");
Directory.CreateDirectory(root);
using StubServer server = new(port, token, root);
server.Start();
Console.WriteLine($"HDS at {server.HdsAddress}, RMS at {server.RmsAddress} (files in {root}); press Enter to stop.");
Console.ReadLine();
