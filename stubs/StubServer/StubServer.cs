// Stand-in for the HDS data store server and the RMS file server, which are outside programs. It does the
// real work on this machine: HDS stores are JSON trees kept in memory, RMS files live under a root folder.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace BradaVan.Stubs;

/// <summary>
/// An HDS and RMS server on 127.0.0.1, under /hds/ and /rms/, that checks a bearer token.
/// </summary>
public sealed class StubServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string token;
    private readonly string root;
    private readonly Dictionary<string, JsonNode> stores = new();
    private readonly Dictionary<string, string> scopes = new();

    public int Port { get; }
    public Uri HdsAddress => new($"http://127.0.0.1:{Port}/hds/");
    public Uri RmsAddress => new($"http://127.0.0.1:{Port}/rms/");

    /// <param name="port">The port, or 0 for a free one.</param>
    public StubServer(int port, string token, string rmsRoot)
    {
        Port = port != 0 ? port : GetFreePort();
        this.token = token;
        root = Path.GetFullPath(rmsRoot);
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
    }

    public void Start()
    {
        listener.Start();
        new Thread(Listen) { IsBackground = true, Name = "StubServer" }.Start();
    }

    public void Dispose() => listener.Close();

    private static int GetFreePort()
    {
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        try
        {
            bool reading = request.HttpMethod is "GET" or "HEAD";
            // HDS asks for the token on every request, RMS only to change files: downloads are open.
            if (request.Headers["Authorization"] != "Bearer " + token && !(reading && request.Url!.AbsolutePath.StartsWith("/rms/")))
                Answer(context, 401, Message("Invalid token"));
            else if (request.Url!.AbsolutePath.StartsWith("/hds/"))
                HandleHds(context, Segments(request.Url.AbsolutePath["/hds/".Length..]));
            else if (request.Url.AbsolutePath.StartsWith("/rms/"))
                HandleRms(context, string.Join('/', Segments(request.Url.AbsolutePath["/rms/".Length..])));
            else
                Answer(context, 404, Message("Unknown service"));
        }
        catch (HttpListenerException)
        {
            // The client went away during the answer, as a cancelled download does.
            context.Response.Abort();
        }
        catch (Exception e)
        {
            Answer(context, 400, Message(e.Message));
        }
    }

    #region HDS

    private void HandleHds(HttpListenerContext context, string[] segments)
    {
        string method = context.Request.HttpMethod;
        if (segments.Length == 0)
            throw new ArgumentException("No store named");
        string store = segments[0];
        string[] path = segments[1..];
        JsonNode? body = ReadJson(context.Request);

        lock (stores)
        {
            string? scope = context.Request.QueryString["scope"];
            if (method == "PUT" && scope != null && path.Length == 0)
            {
                if (!stores.ContainsKey(store))
                {
                    stores[store] = body ?? new JsonObject();
                    scopes[store] = scope;
                }
                Answer(context, 200, Location(path));
                return;
            }
            if (!stores.TryGetValue(store, out JsonNode? rootNode))
            {
                Answer(context, 404, Message("No store named " + store));
                return;
            }

            JsonNode? node = Find(rootNode, path);
            switch (method)
            {
                case "GET":
                    Answer(context, node != null ? 200 : 404, node?.ToJsonString() ?? Message("Nothing at " + string.Join('/', path)));
                    return;
                case "POST":
                    if (node is not JsonArray array)
                        throw new ArgumentException("Elements can only be added to an array");
                    array.Add(body);
                    Answer(context, 200, Location(path.Append("$" + (array.Count - 1)).ToArray()));
                    return;
                case "PUT":
                    if (path.Length == 0)
                        stores[store] = body ?? new JsonObject();
                    else if (!SetChild(Find(rootNode, path[..^1]), path[^1], body))
                    {
                        Answer(context, 404, Message("No parent for " + string.Join('/', path)));
                        return;
                    }
                    Answer(context, 200, Location(path));
                    return;
                case "PATCH":
                    if (node is not JsonObject target || body is not JsonObject patch)
                        throw new ArgumentException("Only an object can be patched with an object");
                    foreach (var (key, value) in patch.ToArray())
                    {
                        patch.Remove(key);
                        target[key] = value;
                    }
                    Answer(context, 200, Location(path));
                    return;
                case "DELETE":
                    if (node == null)
                        Answer(context, 404, Message("Nothing at " + string.Join('/', path)));
                    else
                    {
                        if (path.Length == 0)
                            stores.Remove(store);
                        else if (node.Parent is JsonObject parent)
                            parent.Remove(path[^1]);
                        else
                            ((JsonArray)node.Parent!).Remove(node);
                        Answer(context, 200, Location(path));
                    }
                    return;
                default:
                    Answer(context, 405, Message("Unsupported method " + method));
                    return;
            }
        }
    }

    /// <summary>
    /// Walks a path: names index objects, "$N" elements index arrays.
    /// </summary>
    private static JsonNode? Find(JsonNode? node, string[] path)
    {
        foreach (string name in path)
        {
            node = node switch
            {
                JsonObject obj => obj[name],
                JsonArray array when TryIndex(name, array, out int index) => array[index],
                _ => null
            };
        }
        return node;
    }

    private static bool SetChild(JsonNode? parent, string name, JsonNode? value)
    {
        if (parent is JsonObject obj)
            obj[name] = value;
        else if (parent is JsonArray array && TryIndex(name, array, out int index))
            array[index] = value;
        else
            return false;
        return true;
    }

    private static bool TryIndex(string name, JsonArray array, out int index) =>
        int.TryParse(name.TrimStart('$'), out index) && name.StartsWith('$') && index >= 0 && index < array.Count;

    private static string Location(string[] path) => new JsonObject { ["Path"] = string.Join('/', path) }.ToJsonString();

    private static JsonNode? ReadJson(HttpListenerRequest request)
    {
        using StreamReader reader = new(request.InputStream, Encoding.UTF8);
        string text = reader.ReadToEnd();
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    #endregion
    #region RMS

    private void HandleRms(HttpListenerContext context, string relative)
    {
        string path = Path.GetFullPath(Path.Combine(root, relative));
        if (!path.StartsWith(root))
            throw new ArgumentException("Path outside of the root folder");
        string method = context.Request.HttpMethod;
        string packed = path.EndsWith(".ppf") ? path[..^4] : "";

        if (method is "GET" or "HEAD")
        {
            if (File.Exists(path))
                Answer(context, 200, File.ReadAllBytes(path), "application/octet-stream");
            else if (Directory.Exists(path))
                Answer(context, 200, Listing(path));
            else if (Directory.Exists(packed))
                Answer(context, 200, Pack(packed), "application/octet-stream");
            else
                Answer(context, 404, Message("No file at " + relative));
            return;
        }
        switch (method)
        {
            case "POST":
            case "PUT":
                if (method == "POST" && File.Exists(path))
                {
                    Answer(context, 409, Message("A file named " + relative + " already exists"));
                    return;
                }
                byte[] data = ReadFileField(context.Request);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, data);
                Answer(context, 200, new JsonObject { ["Path"] = relative, ["Size"] = data.Length }.ToJsonString());
                return;
            case "DELETE":
                if (File.Exists(path))
                    File.Delete(path);
                else if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else
                {
                    Answer(context, 404, Message("No file at " + relative));
                    return;
                }
                Answer(context, 200, new JsonObject { ["Path"] = relative }.ToJsonString());
                return;
            default:
                Answer(context, 405, Message("Unsupported method " + method));
                return;
        }
    }

    private static string Listing(string directory) => new JsonObject
    {
        ["Files"] = new JsonArray(Directory.GetFiles(directory).Order()
            .Select(f => (JsonNode)new JsonObject { ["Name"] = Path.GetFileName(f), ["Size"] = new FileInfo(f).Length }).ToArray()),
        ["Folders"] = new JsonArray(Directory.GetDirectories(directory).Order().Select(d => (JsonNode)Path.GetFileName(d)!).ToArray())
    }.ToJsonString();

    /// <summary>
    /// Packs a folder as a ZIP archive; its bytes only change when the files do.
    /// </summary>
    private static byte[] Pack(string directory)
    {
        using MemoryStream package = new();
        using (ZipArchive archive = new(package, ZipArchiveMode.Create, true))
        {
            foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Order())
                archive.CreateEntryFromFile(file, Path.GetRelativePath(directory, file).Replace('\\', '/'));
        }
        return package.ToArray();
    }

    /// <summary>
    /// Reads the multipart form field "File" of a request.
    /// </summary>
    private static byte[] ReadFileField(HttpListenerRequest request)
    {
        string boundary = "--" + request.ContentType!.Split("boundary=")[1].Trim('"');
        using MemoryStream body = new();
        request.InputStream.CopyTo(body);
        byte[] data = body.ToArray();
        byte[] separator = Encoding.ASCII.GetBytes(boundary);
        byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int start = IndexOf(data, separator, 0);
        while (start >= 0)
        {
            int next = IndexOf(data, separator, start + separator.Length);
            if (next < 0)
                break;
            int content = IndexOf(data, headerEnd, start) + headerEnd.Length;
            string headers = Encoding.UTF8.GetString(data, start, content - start);
            if (headers.Contains("name=File;") || headers.Contains("name=\"File\""))
                return data[content..(next - 2)];
            start = next;
        }
        throw new ArgumentException("No \"File\" field in the request");
    }

    private static int IndexOf(byte[] data, byte[] value, int from) =>
        from > data.Length ? -1 : data.AsSpan(from).IndexOf(value) is int i && i >= 0 ? from + i : -1;

    #endregion

    private static string[] Segments(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

    private static string Message(string message) => new JsonObject { ["Message"] = message }.ToJsonString();

    private static void Answer(HttpListenerContext context, int status, string json) => Answer(context, status, Encoding.UTF8.GetBytes(json), "application/json");

    private static void Answer(HttpListenerContext context, int status, byte[] body, string type)
    {
        HttpListenerResponse response = context.Response;
        response.StatusCode = status;
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        if (context.Request.HttpMethod != "HEAD")
            response.OutputStream.Write(body);
        response.Close();
    }
}
