using BradaVan.IO.Serialization;
using BradaVan.IO.Serialization.XML;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradaVan.Net.HDS
{
    /// <summary>
    /// Represents a handle to access a HDS DataStore
    /// </summary>
    public class DataStore
    {
        /// <summary>
        /// The name of the global scope of the datastore
        /// </summary>
        public const string GlobalScope = "Global";

        /// <summary>
        /// The name of the user scope of the datastore
        /// </summary>
        public const string UserScope = "User";
        /// <summary>
        /// The client of this datastore
        /// </summary>
        public HDSClient Client { get; private set; }

        /// <summary>
        /// The address of this datastore
        /// </summary>
        public Uri Address { get; private set; }

        /// <summary>
        /// The string is parsed at once, so a malformed address throws UriFormatException here
        /// rather than on the first request.
        /// </summary>
        internal DataStore(HDSClient client, string address) : this(client, new Uri(address)) { }

        /// <summary>
        /// Only the client and the base address are kept; no request is made here, so the store is
        /// not checked to exist until the first call.
        /// </summary>
        internal DataStore(HDSClient client, Uri address)
        {
            // Every operation is forwarded to this client, which owns the connection and does the
            // HTTP work.
            this.Client = client;
            // This is the base against which every element path is resolved, so its trailing slash
            // decides how relative paths combine.
            this.Address = address;
        }

        /// <summary>
        /// Get an element in the datastore
        /// </summary>
        /// <param name="path">The path of the element</param>
        /// <returns>The fetched element or null</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement Get(string path) => Client.Get(GetPathUrl(path));

        /// <summary>
        /// Asynchronously get an element in the datastore
        /// </summary>
        /// <param name="path">The path of the element</param>
        /// <returns>The fetched element or null</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> GetAsync(string path) => await Client.GetAsync(GetPathUrl(path));

        /// <summary>
        /// Add an element to the datastore (append to path)
        /// </summary>
        /// <param name="path">The path base to append to</param>
        /// <param name="element">The element to add</param>
        /// <returns>The location of the added element</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement? Add(string path, SElement element, bool sendType = true) => Client.Add(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Asynchronously add an element to the datastore (append to path)
        /// </summary>
        /// <param name="path">The path base to append to</param>
        /// <param name="element">The element to add</param>
        /// <returns>The location of the added element</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> AddAsync(string path, SElement element, bool sendType = true) => await Client.AddAsync(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Set an element value in the datastore
        /// </summary>
        /// <param name="path">The path to set</param>
        /// <param name="element">The value to set at the path</param>
        /// <returns>The location of the element is set</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement? Set(string path, SElement element, bool sendType = true) => Client.Set(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Set an element value in the datastore
        /// </summary>
        /// <param name="path">The path to set</param>
        /// <param name="element">The value to set at the path</param>
        /// <returns>The location of the element is set</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> SetAsync(string path, SElement element, bool sendType = true) => await Client.SetAsync(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Patch an element value in the datastore
        /// </summary>
        /// <param name="path">The path to set</param>
        /// <param name="element">The value to set at the path</param>
        /// <returns>The location of the element is set</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement? Patch(string path, SElement element, bool sendType = true) => Client.Patch(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Asynchronously patch an element value in the datastore
        /// </summary>
        /// <param name="path">The path to set</param>
        /// <param name="element">The value to set at the path</param>
        /// <returns>The location of the element is set</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> PatchAsync(string path, SElement element, bool sendType = true) => await Client.PatchAsync(GetPathUrl(path), element, sendType);

        /// <summary>
        /// Remove an element in the datastore
        /// </summary>
        /// <param name="path">The path that should be removed</param>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public void Remove(string path) => Client.Remove(GetPathUrl(path));

        /// <summary>
        /// Asynchronously remove an element in the datastore
        /// </summary>
        /// <param name="path">The path that should be removed</param>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> RemoveAsync(string path) => await Client.RemoveAsync(GetPathUrl(path));

        /// <summary>
        /// Get the root element data store (same as calling Get(""))
        /// </summary>
        /// <returns>The root element of the datastore</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement? GetRoot() => Get("");

        /// <summary>
        /// Asynchronously get the root element data store (same as calling GetAsync(""))
        /// </summary>
        /// <returns>The root element of the datastore</returns>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public async Task<SElement?> GetRootAsync() => await GetAsync("");

        /// <summary>
        /// Create this datastore if it doesn't already exist with an optional root element
        /// </summary>
        /// <param name="scope">The scope of the datastore</param>
        /// <param name="root">Optional root element</param>
        public void Create(string scope, SElement? root = null) => Client.CreateStore(Address, scope, root);

        /// <summary>
        /// Asynchronously create this datastore if it doesn't already exist with an optional root element
        /// </summary>
        /// <param name="scope">The scope of the datastore</param>
        /// <param name="root">Optional root element</param>
        public async Task CreateAsync(string scope, SElement? root = null) => await Client.CreateStoreAsync(Address, scope, root);

        /// <summary>
        /// Create a global scoped datastore if it doesn't already exist with an optional root element
        /// </summary>
        /// <param name="root">Optional root element</param>
        public void CreateGlobal(SElement? root = null) => Client.CreateGlobalStore(Address, root);

        /// <summary>
        /// Asynchronously create a global scoped datastore if it doesn't already exist with an optional root element
        /// </summary>
        /// <param name="root">Optional root element</param>
        public async Task CreateGlobalAsync(SElement? root = null) => await Client.CreateGlobalStoreAsync(Address, root);

        /// <summary>
        /// Delete this datastore (the root path) and everything on it recursively
        /// </summary>
        public void Delete() => Remove("");

        /// <summary>
        /// Asynchronously delete this datastore (the root path) and everything on it recursively
        /// </summary>
        public async Task DeleteAsync() => await RemoveAsync("");

        /// <summary>
        /// Gets or sets an element value at path     
        /// </summary>
        /// <param name="path">The path of the element</param>
        /// <exception cref="HttpException">An HTTP error occurred</exception>
        public SElement? this[string path]
        {
            // Goes through Get, so a missing element reads as null rather than throwing; HTTP
            // failures still raise HttpException.
            get => Get(path);
            // Always sends the type information, matching the default of Set; call Set directly to
            // omit it.
            set => Set(path, value, true);
        }

        private Uri GetPathUrl(string path) => new(Address, path);
    }
}
