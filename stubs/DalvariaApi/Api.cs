// Stands in for the maker's DalvariaApi client library (Api, ApiCredentials, EntitySchema and its exceptions).
// Instead of calling the maker's web server, it serves each call in process from the folder that the server
// URL names (a file: URL or a path): see Server.cs for what that folder holds.
using System;
using System.Collections.Generic;

namespace DalvariaApi
{
    public class ApiCredentials
    {
        public ApiCredentials(string serverUrl, string company, string userName, string password)
        {
            ServerUrl = serverUrl;
            Company = company;
            UserName = userName;
            Password = password;
        }

        public string ServerUrl { get; private set; }
        public string Company { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    public class EntitySchema
    {
        internal EntitySchema(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Api
    {
        internal Server Server { get; private set; }

        public Api(ApiCredentials credentials)
        {
            Server = new Server(credentials);
        }

        public EntitySchema GetEntitySchema(string path)
        {
            Server.Authenticate();
            Server.CheckEntity(path);
            return new EntitySchema(path);
        }

        public ApiQuery CreateQuery(EntitySchema schema)
        {
            return new ApiQuery(this, schema);
        }

        public string ExecuteRaw(string action, string urlParams, string method)
        {
            return ExecuteRaw(action, urlParams, method, null);
        }

        public string ExecuteRaw(string action, string urlParams, string method, string body)
        {
            Server.Authenticate();
            return Server.ExecuteAction(action, urlParams, method, body);
        }

        public ApiUpdate CreateCreate(EntitySchema schema, RecordSet records)
        {
            return new ApiUpdate(this, schema, records, true);
        }

        public ApiUpdate CreateUpdate(EntitySchema schema, RecordSet records)
        {
            return new ApiUpdate(this, schema, records, false);
        }
    }

    public class ApiError
    {
        public ApiError(string field, string error)
        {
            Field = field;
            Error = error;
        }

        public string Field { get; private set; }
        public string Error { get; private set; }
    }

    /// <summary>
    /// The errors of one record of an update.
    /// </summary>
    public class ApiRowErrors
    {
        public List<ApiError> Errors { get; } = new List<ApiError>();
    }

    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }

        public ApiException(string message, string field, string error) : base(message)
        {
            var row = new ApiRowErrors();
            row.Errors.Add(new ApiError(field, error));
            Errors.Add(row);
        }

        public List<ApiRowErrors> Errors { get; } = new List<ApiRowErrors>();
    }
}
