using System.Net;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json.Nodes;
using BradaVan.Extensions;
using BradaVan.IO.Serialization;
using BradaVan.IO.Serialization.JSON;

namespace BradaVan.Net.HDS
{
    /// <summary>
    /// Client for the HDS data store server. Bodies are JSON; an error answer throws HDSException
    /// with the server's message, and a failed connection throws NetworkException.
    /// </summary>
    public class HDSClient : IDisposable
    {
        /// <summary>
        /// The environment variable that holds the server's base address.
        /// </summary>
        public const string AddressVariable = "BRADAVAN_HDS_URL";
        private const string DefaultAddress = "http://localhost:8480/hds/";
        private const string JsonMimeType = "application/json";
        private const string TokenAuthScheme = "Bearer";
        private const string MessageField = "Message";

        private readonly HttpClient client = new();
        private readonly string token;

        /// <summary>
        /// The server's base address, under which each store has its own address.
        /// </summary>
        public Uri Address { get; }

        public HDSClient(string token)
        {
            this.token = token;
            Address = new Uri(Environment.GetEnvironmentVariable(AddressVariable) ?? DefaultAddress);
        }

        /// <summary>
        /// Gets a handle to a store; its address ends in '/', so paths resolve under it.
        /// </summary>
        public DataStore GetStore(string name) => new(this, new Uri(Address, Uri.EscapeDataString(name) + "/"));

        /// <returns>The element, or null where there is none.</returns>
        public SElement? Get(Uri url) => Send(HttpMethod.Get, url, null, false);
        public Task<SElement?> GetAsync(Uri url) => SendAsync(HttpMethod.Get, url, null, false);

        /// <returns>The location of the added element.</returns>
        public SElement? Add(Uri url, SElement element, bool sendType) => Send(HttpMethod.Post, url, element, sendType);
        public Task<SElement?> AddAsync(Uri url, SElement element, bool sendType) => SendAsync(HttpMethod.Post, url, element, sendType);

        /// <returns>The location of the element set.</returns>
        public SElement? Set(Uri url, SElement element, bool sendType) => Send(HttpMethod.Put, url, element, sendType);
        public Task<SElement?> SetAsync(Uri url, SElement element, bool sendType) => SendAsync(HttpMethod.Put, url, element, sendType);

        /// <summary>
        /// Merges the keys of an object into the object at the url.
        /// </summary>
        public SElement? Patch(Uri url, SElement element, bool sendType) => Send(HttpMethod.Patch, url, element, sendType);
        public Task<SElement?> PatchAsync(Uri url, SElement element, bool sendType) => SendAsync(HttpMethod.Patch, url, element, sendType);

        public void Remove(Uri url) => Send(HttpMethod.Delete, url, null, false);
        public Task<SElement?> RemoveAsync(Uri url) => SendAsync(HttpMethod.Delete, url, null, false);

        /// <summary>
        /// Creates the store at the address, with its scope and root, unless it exists already.
        /// </summary>
        public void CreateStore(Uri address, string scope, SElement? root) => Send(HttpMethod.Put, GetCreateUrl(address, scope), root, true);
        public Task CreateStoreAsync(Uri address, string scope, SElement? root) => SendAsync(HttpMethod.Put, GetCreateUrl(address, scope), root, true);

        public void CreateGlobalStore(Uri address, SElement? root) => CreateStore(address, DataStore.GlobalScope, root);
        public Task CreateGlobalStoreAsync(Uri address, SElement? root) => CreateStoreAsync(address, DataStore.GlobalScope, root);

        public void Dispose()
        {
            client.Dispose();
            GC.SuppressFinalize(this);
        }

        private static Uri GetCreateUrl(Uri address, string scope) => new(address, "?scope=" + Uri.EscapeDataString(scope));

        private SElement? Send(HttpMethod method, Uri url, SElement? element, bool sendType)
        {
            using var request = GetRequest(method, url, element, sendType);
            try
            {
                using var response = client.Send(request);
                return GetElementFromResponse(method, response, response.Content.ReadAsStream());
            }
            catch (HttpRequestException e)
            {
                throw new NetworkException("Unable to reach the HDS server: " + e.Message);
            }
        }

        private async Task<SElement?> SendAsync(HttpMethod method, Uri url, SElement? element, bool sendType)
        {
            using var request = GetRequest(method, url, element, sendType);
            try
            {
                using var response = await client.SendAsync(request);
                return GetElementFromResponse(method, response, await response.Content.ReadAsStreamAsync());
            }
            catch (HttpRequestException e)
            {
                throw new NetworkException("Unable to reach the HDS server: " + e.Message);
            }
        }

        private HttpRequestMessage GetRequest(HttpMethod method, Uri url, SElement? element, bool sendType)
        {
            HttpRequestMessage request = new(method, url);
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("HDSClient", typeof(HDSClient).GetVersion()?.ToString() ?? "1"));
            request.Headers.Authorization = new AuthenticationHeaderValue(TokenAuthScheme, token);
            if (element != null)
            {
                JsonNode json = JSONSerializer.CreateJSON(element);
                if (!sendType)
                    json = RemoveTypes(json)!;
                request.Content = new StringContent(json.ToJsonString(), Encoding.UTF8, JsonMimeType);
            }
            return request;
        }

        /// <summary>
        /// A missing element reads as null; any other answer than 200 throws.
        /// </summary>
        private static SElement? GetElementFromResponse(HttpMethod method, HttpResponseMessage response, Stream body)
        {
            if (response.StatusCode == HttpStatusCode.NotFound && method == HttpMethod.Get)
                return null;
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string message;
                try
                {
                    message = SElement.ParseJSON(body)[MessageField].Value;
                }
                catch (Exception e) when (e is SerializationException || e is KeyNotFoundException)
                {
                    message = "Error " + (int)response.StatusCode;
                }
                throw new HDSException(message);
            }
            return body.Length == 0 ? null : SElement.ParseJSON(body);
        }

        /// <summary>
        /// Drops the type meta entries, keeping values and items.
        /// </summary>
        private static JsonNode? RemoveTypes(JsonNode? node) => node switch
        {
            JsonObject obj when obj[JSONMeta.Value] is JsonNode value => value.DeepClone(),
            JsonObject obj when obj[JSONMeta.Items] is JsonArray items => RemoveTypes(items),
            JsonObject obj => new JsonObject(obj.Where(p => !p.Key.StartsWith("__")).Select(p => KeyValuePair.Create(p.Key, RemoveTypes(p.Value)))),
            JsonArray array => new JsonArray(array.Select(RemoveTypes).ToArray()),
            _ => node?.DeepClone()
        };
    }
}
