/*
 * Sends GET requests and JSON-bodied POST requests through one injected HttpClient, and turns each
 * reply into a T. Both request methods pass their response to ReadAsync. ReadAsync reads the body
 * as text before it checks the status, so a failed reply's body ends up inside the thrown
 * exception.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace DalnoMex.SoftwareEC.V3.WPF.Service
{
    /// <summary>
    /// IHttpService over one HttpClient: replies are JSON read into T, and POST data is sent as a
    /// JSON body. A reply with a failure status throws CustomHttpRequestException.
    /// </summary>
    public class HttpService : IHttpService
    {
        private readonly HttpClient httpClient;

        public HttpService(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public async Task<T> GetAsync<T>(string url)
        {
            return await ReadAsync<T>(await httpClient.GetAsync(url));
        }

        public async Task<T> PostAsync<T>(string url, object data)
        {
            return await ReadAsync<T>(await httpClient.PostAsJsonAsync(url, data));
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            string content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new CustomHttpRequestException(response.StatusCode, content);
            }
            // The Web options match JSON names case-insensitively and use camelCase, so "userName"
            // fills UserName.
            return JsonSerializer.Deserialize<T>(content, JsonSerializerOptions.Web)!;
        }

        public class CustomHttpRequestException : HttpRequestException
        {
            /// <summary>
            /// A 404 reply with body "x" gives the message "HTTP 404: x", and the code stays
            /// readable through the base StatusCode property.
            /// </summary>
            public CustomHttpRequestException(HttpStatusCode statusCode, string content)
                : base($"HTTP {(int)statusCode}: {content}", null, statusCode)
            {
            }
        }
    }
}
