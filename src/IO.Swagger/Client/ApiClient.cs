using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Settings of one API object: the service's base path and the headers sent with every call.
    /// The environment variable SERVICE_URL, when set, gives the service's root address instead.
    /// </summary>
    public class Configuration
    {
        public string BasePath { get; set; } = (Environment.GetEnvironmentVariable("SERVICE_URL") ?? "https://app.evvetix.com") + "/wrapi/v1";

        public Dictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();

        public void AddDefaultHeader(string key, string value)
        {
            DefaultHeader[key] = value;
        }
    }

    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, T data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }

        public T Data { get; }
    }

    /// <summary>
    /// Base of the API classes: posts multipart form data to a path under the base path and reads the
    /// JSON answer. Fields whose value is null are left out; a stream is sent as a file. An error
    /// status throws, with the service's answer in the message.
    /// </summary>
    public abstract class ApiClient
    {
        private static readonly HttpClient http = new HttpClient();

        public Configuration Configuration { get; } = new Configuration();

        protected ApiResponse<T> Post<T>(string path, params (string Name, object Value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in fields)
            {
                if (field.Value is Stream stream)
                    form.Add(new StreamContent(stream), field.Name, Path.GetFileName((stream as FileStream)?.Name ?? field.Name));
                else if (field.Value != null)
                    form.Add(new StringContent(Convert.ToString(field.Value, CultureInfo.InvariantCulture)), field.Name);
            }

            var request = new HttpRequestMessage(HttpMethod.Post, Configuration.BasePath + path) { Content = form };
            foreach (var header in Configuration.DefaultHeader)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);

            // Run outside the caller's synchronization context, so a call from the UI thread can wait.
            var (status, content) = Task.Run(async () =>
            {
                using (HttpResponseMessage response = await http.SendAsync(request))
                    return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
            }).GetAwaiter().GetResult();

            if (status >= 400)
                throw new HttpRequestException(string.Format("Error calling {0}: {1} {2}", path.TrimStart('/'), status, content));

            return new ApiResponse<T>(status, JsonConvert.DeserializeObject<T>(content));
        }
    }
}
