/*
 * Contract for typed HTTP calls: a GET, and a POST with a body, each returning the response as T.
 */
using System.Threading.Tasks;

namespace DalnoMex.SoftwareEC.V3.WPF.Service
{
    public interface IHttpService
    {
        Task<T> GetAsync<T>(string url);
        Task<T> PostAsync<T>(string url, object data);
    }
}
