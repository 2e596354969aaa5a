// The game's server stand-in: one request's fields (query and url-encoded body, as BestHTTP sends them) and its errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using LastHero.Network.Data;

namespace GameServer
{
    internal sealed class Call
    {
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        // The {id} segment of the path, if the route has one.
        public string Id;

        public string Optional(string name)
        {
            string value;
            return Fields.TryGetValue(name, out value) ? value : null;
        }

        public string Field(string name)
        {
            var value = Optional(name);
            if (value == null)
            {
                throw new ServerError(400, Errors.BadRequest, "Missing field " + name);
            }
            return value;
        }

        public long Long(string name)
        {
            long value;
            if (!long.TryParse(Field(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new ServerError(400, Errors.BadRequest, "Field " + name + " is not a number");
            }
            return value;
        }

        public int Int(string name)
        {
            return (int)Long(name);
        }

        public T Json<T>(string name)
        {
            try
            {
                return GameServer.Json.Read<T>(Field(name));
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new ServerError(400, Errors.BadRequest, "Field " + name + " is not valid: " + e.Message);
            }
        }

        public int IntId()
        {
            int value;
            if (!int.TryParse(Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new ServerError(404, Errors.NotFound, "No such id " + Id);
            }
            return value;
        }
    }

    // An answer other than 200: the HTTP status and the ErrorMessage the client parses.
    internal sealed class ServerError : Exception
    {
        public readonly int Status;
        public readonly int Code;

        public ServerError(int status, int code, string description) : base(description)
        {
            Status = status;
            Code = code;
        }

        public ErrorMessage ToMessage()
        {
            return new ErrorMessage { errorCode = Code, description = Message };
        }
    }

    // ErrorMessage.errorCode values.
    internal static class Errors
    {
        public const int BadRequest = 1;
        public const int NotFound = 2;
        public const int Unauthorized = 3;
        public const int NotEnoughGold = 10;
        public const int NotEnoughCrystals = 11;
        public const int NotEnoughResources = 12;
        public const int StorageFull = 13;
        public const int QueueFull = 14;
        public const int NoFreeWorker = 15;
        public const int NotEnoughHeroes = 16;
        public const int NotReady = 17;
        public const int NotAvailable = 18;
    }
}
