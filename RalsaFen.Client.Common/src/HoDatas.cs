/*
 * Declares a shared base class that picks a storage back end and gets a server connector from a
 * factory. It also declares the client's service interfaces: create, read, update and delete
 * calls, routed calls that return typed responses, login, command execution, profiles and
 * container searches. Classes derived from the base get their connector once, during construction,
 * and keep it in svc. The interfaces declare operations only, so all behaviour lives in the
 * classes that implement them.
 */
namespace RalsaFen.Client.Common
{
    using System;
    using Newtonsoft.Json;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Converters;
    using System.Collections.Generic;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Net.Http;

    // base class
    public class _base
    {
        /// <summary>
        /// Holds the storage enum's name as text, such as "MongoDB" for the constructors that give
        /// no storage, and is set only by _config.
        /// </summary>
        internal string _storageType;
        /// <summary>
        /// Set by every constructor from the factory's Get call; derived classes reach the server
        /// through it.
        /// </summary>
        internal IHoServerConnector svc;
        /// <summary>
        /// All three constructors call this, so the storage name and the connector are always set
        /// together; url stays an empty string when the caller gives none.
        /// </summary>
        private void _config(IFactory fac, StorageType storage, string url = "") { _storageType = storage.ToString(); svc = fac.Get(storage, url); }
        public _base(IFactory fac) { _config(fac, StorageType.MongoDB); }
        public _base(IFactory fac, StorageType storage) { _config(fac, storage); }
        /// <summary>
        /// Giving a url fixes the storage to MongoDB, since no constructor takes both a storage and
        /// a url.
        /// </summary>
        public _base(IFactory fac, string url) { _config(fac, StorageType.MongoDB, url); }
    }

    // client configuration
    public interface IFactory
    {
        HConfig config { get; set; }
        void Dispose();
        IHoServerConnector Client { get; set; }
        /// <summary>
        /// Returns a connector for the given storage; url is optional and defaults to empty, which
        /// _base relies on.
        /// </summary>
        IHoServerConnector Get(StorageType storage, string url = "");
    }
    // database service
    public interface IHo
    {
        // security key for request authorization
        string SecretKey { get; set; }
        // basic crud
        BasicResponse Add(InsertRequest request);
        BasicResponse Update(UpdateRequest request);
        /// <summary>
        /// Delete, GetById and Count take a SearchRequest, so they pick their records by search
        /// criteria; GetById and Count return a SearchResult, as Search does.
        /// </summary>
        BasicResponse Delete(SearchRequest request);
        SearchResult GetById(SearchRequest request);
        SearchResult Count(SearchRequest request);
        SearchResult Search(SearchRequest request);
        // basic run
        BasicResponse BasicCall(string root, string action, Object request, bool checkStorage = true, bool checkSecret = true);
        // search run
        SearchResult SearchCall(string root, string action, Object request, bool checkStorage = true, bool checkSecret = true);
        // authentication run
        AuthResponse AuthCall(string root, string action, Object request, bool checkStorage = true, bool checkSecret = true);
        // standard one response
        T Run<T>(string exchange, string queue, Object request, bool checkStorage = true, bool checkSecret = true);
    }

    // database topic service
    public interface IHoAction
    {
        /// <summary>
        /// Each call names a public key and an endpoint; GetById takes the id as a string, and the
        /// others take an untyped document.
        /// </summary>
        BasicResponse Add(string publickey, string endpoint, Object document);
        BasicResponse Delete(string publickey, string endpoint, Object document);
        BasicResponse GetById(string publickey, string endpoint, string id);
        BasicResponse Update(string publickey, string endpoint, Object document);
        SearchResult Search(string publickey, string endpoint, Object document);
    }

    // authentication service
    public interface IHoAuth
    {
        AuthResponse Login(Object request);
        AuthResponse LoginPro(string pk, Object request);
        AuthResponse AliasLogin(string alias, Object request, string role);
    }

    /// <summary>
    /// Has the same six operations as the CRUD part of IHo, without the secret key or the routed
    /// call methods.
    /// </summary>
    public interface IHoCrud
    {
        BasicResponse Add(InsertRequest request);
        BasicResponse Update(UpdateRequest request);
        BasicResponse Delete(SearchRequest request);
        SearchResult GetById(SearchRequest request);
        SearchResult Count(SearchRequest request);
        SearchResult Search(SearchRequest request);

    }

    // mysql service
    public interface IHoMySql
    {
        BasicResponse Exec(string cmd);
        SearchResult Select(string cmd);
    }

    //profile service
    public interface IHoProfile
    {
        BasicResponse Add(Object document);
        SearchResult List(Object document);
    }

    // search service
    public interface IHoSearch
    {
        SearchResult Run(string container);
        /// <summary>
        /// The overloads go from a container name alone, to a container with an untyped parameters
        /// object, to a full SearchRequest.
        /// </summary>
        SearchResult Run(string container, Object parameters);
        SearchResult Run(SearchRequest request);
    }
}
