// Stand-in for System.Management (WMI), which does not run under Mono. It answers
// "SELECT * FROM <class>" from a plain instance store: the file
// <store>/<one folder per namespace segment>/<class>.json, a JSON array of objects whose
// properties are the instance's properties. <store> is named by the WMI_REPOSITORY variable.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        /// <summary>
        /// The options are ignored in this stub, unlike System.Management, where they supply the
        /// credentials used when the scope connects.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly JObject properties;

        internal ManagementObject(JObject properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// A missing property gives null in this stub, unlike System.Management, which throws a
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => (properties[propertyName] as JValue)?.Value;
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match match = Regex.Match(query.QueryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }

            string store = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            string namespacePath = string.IsNullOrEmpty(store) ? null : System.IO.Path.Combine(new[] { store }.Concat(scope.Path.Split('\\', '/')).ToArray());
            if (namespacePath == null || !Directory.Exists(namespacePath))
            {
                throw new ManagementException("Invalid namespace");
            }

            string classFile = System.IO.Path.Combine(namespacePath, match.Groups[1].Value + ".json");
            if (!File.Exists(classFile))
            {
                throw new ManagementException("Invalid class");
            }

            return JsonConvert.DeserializeObject<JArray>(File.ReadAllText(classFile)).OfType<JObject>().Select(x => new ManagementObject(x)).ToList();
        }
    }
}
