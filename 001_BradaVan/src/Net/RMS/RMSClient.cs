/*
 * Wraps one HttpClient to talk to a remote file service over HTTP. HEAD requests read a file's or
 * folder's size from Content-Length. POST, PUT and DELETE requests send or remove content and
 * return the JSON response body parsed into an SElement. Every call builds its message through
 * GetRequest, which adds a User-Agent, an optional Bearer token and, when a stream is given, a
 * multipart body. Any status other than 200 OK becomes an RMSException, using the JSON Message
 * field when one can be read. The sync and async variants share these helpers and differ only in
 * Send versus SendAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using BradaVan.Extensions;
using BradaVan.IO.Serialization;

namespace BradaVan.Net.RMS
{
    public class RMSClient : IDisposable
    {
        private const string JsonMimeType = "application/json";
        private const string TokenAuthScheme = "Bearer";
        /// <summary>
        /// JSON key read from an error response body to build the RMSException message.
        /// </summary>
        private const string MessageField = "Message";

        /// <summary>
        /// One client is created per RMSClient and reused for every request, including concurrent
        /// async ones. Only Dispose releases it, so calls made after Dispose fail.
        /// </summary>
        private readonly HttpClient client;

        /// <summary>
        /// When null, requests go out with no Authorization header. The value is fixed for the
        /// client's lifetime.
        /// </summary>
        private readonly string? token;

        public RMSClient(string? token = null)
        {
            this.token = token;
            client = new HttpClient();
        }

        /// <summary>
        /// Sends only a HEAD request; a status other than 200 or a response without
        /// Content-Length throws RMSException.
        /// </summary>
        public RemoteFile GetFile(Uri url)
        {
            // The HEAD message carries no body. Request and response are both disposed before
            // returning, so only the response headers are used.
            using (var request = GetRequest(HttpMethod.Head, url, null))
            {
                using (var response = client.Send(request))
                {
                    EnsureResponseOk(response);
                    return new RemoteFile(url, Path.GetFileName(url.LocalPath), response.Content.Headers.ContentLength ?? throw new RMSException("Unknown file size"));
                }
            }
        }

        /// <summary>
        /// Async form of GetFile, with the same HEAD request, status check and size rule.
        /// </summary>
        public async Task<RemoteFile> GetFileAsync(Uri url)
        {
            using (var request = GetRequest(HttpMethod.Head, url, null))
            {
                using (var response = await client.SendAsync(request))
                {
                    EnsureResponseOk(response);
                    return new RemoteFile(url, Path.GetFileName(url.LocalPath), response.Content.Headers.ContentLength ?? throw new RMSException("Unknown file size"));
                }
            }
        }

        public RemoteFolder GetFolder(Uri url)
        {
            using (var request = GetRequest(HttpMethod.Head, url, null))
            {
                using (var response = client.Send(request))
                {
                    EnsureResponseOk(response);
                    // The folder size also comes from Content-Length. A path ending in a slash
                    // gives an empty name, because Path.GetFileName returns empty after a trailing
                    // separator.
                    return new RemoteFolder(url, Path.GetFileName(url.LocalPath), response.Content.Headers.ContentLength ?? throw new RMSException("Unknown folder size"));
                }
            }
        }

        public async Task<RemoteFolder> GetFolderAsync(Uri url)
        {
            using (var request = GetRequest(HttpMethod.Head, url, null))
            {
                using (var response = await client.SendAsync(request))
                {
                    EnsureResponseOk(response);
                    return new RemoteFolder(url, Path.GetFileName(url.LocalPath), response.Content.Headers.ContentLength ?? throw new RMSException("Unknown folder size"));
                }
            }
        }

        public async Task<SElement> HeadAsync(Uri url)
        {
            return await SendRequestAsync(HttpMethod.Get, url, (Stream?)null);
        }

        /// <summary>
        /// The upload overloads differ only in HTTP method: POST here and PUT in UploadFile. Both
        /// wrap the body as multipart form data.
        /// </summary>
        public SElement UploadNewFile(Uri url, string file)
        {
            return SendRequest(HttpMethod.Post, url, file);
        }

        public SElement UploadNewFile(Uri url, Stream stream)
        {
            return SendRequest(HttpMethod.Post, url, stream);
        }

        public async Task<SElement> UploadNewFileAsync(Uri url, string file)
        {
            return await SendRequestAsync(HttpMethod.Post, url, file);
        }

        public async Task<SElement> UploadNewFileAsync(Uri url, Stream stream)
        {
            return await SendRequestAsync(HttpMethod.Post, url, stream);
        }

        public SElement UploadFile(Uri url, string file)
        {
            return SendRequest(HttpMethod.Put, url, file);
        }

        public SElement UploadFile(Uri url, Stream stream)
        {
            return SendRequest(HttpMethod.Put, url, stream);
        }

        public async Task<SElement> UploadFileAsync(Uri url, string file)
        {
            return await SendRequestAsync(HttpMethod.Put, url, file);
        }

        public async Task<SElement> UploadFileAsync(Uri url, Stream stream)
        {
            return await SendRequestAsync(HttpMethod.Put, url, stream);
        }

        /// <summary>
        /// DELETE is sent with no body, and the response is parsed like any other.
        /// </summary>
        public SElement Delete(Uri url)
        {
            return SendRequest(HttpMethod.Delete, url, (Stream?)null);
        }

        public async Task<SElement> DeleteAsync(Uri url)
        {
            return await SendRequestAsync(HttpMethod.Delete, url, (Stream?)null);
        }


        /// <summary>
        /// Opens the path for reading and passes the stream on; a null path sends no body. A
        /// missing file throws from File.OpenRead before any request is made.
        /// </summary>
        private SElement SendRequest(HttpMethod method, Uri url, string? file = null)
        {
            FileStream? fileStream = file != null ? File.OpenRead(file) : null;
            return SendRequest(method, url, fileStream);
        }

        /// <summary>
        /// The response is parsed inside the using block, because disposing the response first
        /// would leave its content unreadable.
        /// </summary>
        private SElement SendRequest(HttpMethod method, Uri url, Stream? stream = null)
        {
            using (var request = GetRequest(method, url, stream))
            {
                using (var response = client.Send(request))
                {
                    return GetElementFromResponse(response);
                }
            }
        }

        private Task<SElement> SendRequestAsync(HttpMethod method, Uri url, string? file = null)
        {
            FileStream? fileStream = file != null ? File.OpenRead(file) : null;
            return SendRequestAsync(method, url, fileStream);
        }

        private async Task<SElement> SendRequestAsync(HttpMethod method, Uri url, Stream? stream = null)
        {
            using (var request = GetRequest(method, url, stream))
            {
                using (var response = await client.SendAsync(request))
                {
                    return GetElementFromResponse(response);
                }
            }
        }

        /// <summary>
        /// A fresh message is built for each call because an HttpRequestMessage cannot be sent
        /// twice.
        /// </summary>
        private HttpRequestMessage GetRequest(HttpMethod method, Uri url, Stream? stream = null)
        {
            HttpRequestMessage request = new HttpRequestMessage();
            // The version comes from GetVersion on this type's assembly, falling back to "1" when
            // that returns null.
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("RMSClient", typeof(RMSClient).GetVersion()?.ToString() ?? "1"));
            request.Method = method;
            request.RequestUri = url;
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(TokenAuthScheme, token);
            }
            if (stream != null)
            {
                var multipart = new MultipartFormDataContent();
                // The stream becomes a single form part, with both the part name and the file name
                // set to File. Disposing the request disposes this content and the stream inside
                // it.
                multipart.Add(new StreamContent(stream), "File", "File");
                request.Content = multipart;
            }
            return request;
        }

        /// <summary>
        /// Used by the HEAD methods, which need only headers, so on success the body is never
        /// parsed.
        /// </summary>
        private void EnsureResponseOk(HttpResponseMessage response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                ThrowErrorResponse(response);
            }
        }

        /// <summary>
        /// Returns the parsed body only on 200. Any other status throws, including other 2xx codes
        /// such as 201 or 204.
        /// </summary>
        private SElement GetElementFromResponse(HttpResponseMessage response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return ThrowErrorResponse(response);
            }
            return SElement.ParseJSON(response.Content.ReadAsStream());
        }

        /// <summary>
        /// Declared to return SElement only so callers can write return ThrowErrorResponse(...);
        /// every path through it throws.
        /// </summary>
        private SElement ThrowErrorResponse(HttpResponseMessage response)
        {
            try
            {
                // Uses the Message field of the JSON error body, e.g. {"Message": "Not found"}
                // becomes RMSException("Not found"). The RMSException thrown here does not match
                // the catch filter, so it propagates.
                throw new RMSException(SElement.ParseJSON(response.Content.ReadAsStream())[MessageField].Value);
            }
            catch (Exception ex) when (ex is JsonException || ex is SerializationException || ex is KeyNotFoundException)
            {
                // If the body is not JSON or has no Message field, falls back to the numeric
                // status code, e.g. 404 gives "Error 404".
                throw new RMSException("Error " + (int)response.StatusCode);
            }
        }

        public void Dispose()
        {
            client.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
