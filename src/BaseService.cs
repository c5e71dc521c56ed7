using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using SOLLATRA.LibCore.Converters;
using SOLLATRA.LibCore.Formatters;

namespace SOLLATRA.LibCore.Services;

/// <summary>
///     Representa uma classe base genérica para realizar operações de consulta,
///     criação, atualização e exclusão na API.
/// </summary>
/// <typeparam name="T">Tipo genérico que representa o modelo de dados.</typeparam>
/// <param name="endpoint">Rota da API</param>
/// <param name="baseUrl">URL da API</param>
/// <param name="apiKey">Chave de autenticação</param>
/// <exception cref="ArgumentNullException">Exceção lançada quando a URL ou a API Key não são informadas.</exception>
public class BaseService<T>(string endpoint, string baseUrl, string apiKey) where T : class
{
    /// <summary>
    /// A new HttpClient is created for every service instance and never disposed here. The
    /// five-minute timeout applies to every call made through this instance.
    /// </summary>
    protected readonly HttpClient _httpClient = new()
    {
        BaseAddress = new Uri(baseUrl ?? throw new ArgumentNullException(nameof(baseUrl), "Base URL não pode ser nula.")),
        Timeout = TimeSpan.FromMinutes(5),
    };

    protected readonly string Endpoint = endpoint;
    protected string _baseUrl = baseUrl;
    /// <summary>
    /// The key is checked at construction and then sent as the x-api-key header on every request.
    /// </summary>
    private string _apiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey), "API Key não pode ser nula.");

    /// <summary>
    ///     Realiza uma requisição para obter todos os registros.
    /// </summary>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> GetAllAsync()
    {
        var response = await RequestBuilderAsync(HttpMethod.Get, "GetAll");
        // Deserialising returns null when the body is empty or the JSON literal null, so every
        // public method can return null even after a successful status.
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para obter todos os registros que atendem ao filtro informado.
    /// </summary>
    /// <param name="lambda">Expressão lambda para filtrar os registros.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> GetAllByFilterAsync(string lambda)
    {
        // The filter endpoints use POST with no body; the lambda travels only in the query string.
        var response = await RequestBuilderAsync(HttpMethod.Post, $"GetAllByFilter?lambda={Uri.EscapeDataString(lambda)}");
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para obter um registro que atendem ao filtro informado.
    /// </summary>
    /// <param name="lambda">Expressão lambda para filtrar os registros.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> GetByFilterAsync(string lambda)
    {
        var response = await RequestBuilderAsync(HttpMethod.Post, $"GetByFilter?lambda={Uri.EscapeDataString(lambda)}");
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para obter um registro pelo ID.
    /// </summary>
    /// <param name="id">ID do registro a ser obtido.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> GetByIdAsync(int id)
    {
        // The ID becomes the whole route, so GET and DELETE by ID both target Endpoint/{id}.
        var response = await RequestBuilderAsync(HttpMethod.Get, $"{id}");
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para criar um novo registro.
    /// </summary>
    /// <param name="item">Item a ser criado.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> CreateAsync(T item)
    {
        var content = ConvertObjectToHttpContent(item);

        var response = await RequestBuilderAsync(HttpMethod.Post, "Create", content);
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para criar vários registros.
    /// </summary>
    /// <param name="items">Itens a serem criados.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> CreateManyAsync(IEnumerable<T> items)
    {
        var content = ConvertObjectToHttpContent(items);

        var response = await RequestBuilderAsync(HttpMethod.Post, "CreateMany", content);
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para atualizar um registro existente.
    /// </summary>
    /// <param name="item">Item a ser atualizado.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> UpdateAsync(T item)
    {
        var content = ConvertObjectToHttpContent(item);

        var response = await RequestBuilderAsync(HttpMethod.Put, "Update", content);
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para atualizar vários registros existentes.
    /// </summary>
    /// <param name="items">Itens a serem atualizados.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> UpdateManyAsync(IEnumerable<T> items)
    {
        var content = ConvertObjectToHttpContent(items);

        var response = await RequestBuilderAsync(HttpMethod.Put, "UpdateMany", content);
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para deletar um registro pelo ID.
    /// </summary>
    /// <param name="id">ID do registro a ser deletado.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> DeleteAsync(int id)
    {
        var response = await RequestBuilderAsync(HttpMethod.Delete, $"{id}");
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Realiza uma requisição para deletar vários registros pelo IDs.
    /// </summary>
    /// <param name="ids">IDs dos registros a serem deletados.</param>
    public virtual async Task<SOLLATRA.LibCore.Validate.ValidationResult?> DeleteManyAsync(IEnumerable<int> ids)
    {
        var content = ConvertObjectToHttpContent(ids);

        // DELETE is sent with a JSON body holding the ID list, so the server side must accept a
        // body on DELETE.
        var response = await RequestBuilderAsync(HttpMethod.Delete, "DeleteMany", content);
        return JsonConvert.DeserializeObject<SOLLATRA.LibCore.Validate.ValidationResult>(response);
    }

    /// <summary>
    ///     Construtor de requisições HTTP.
    /// </summary>
    /// <param name="metodo">Método da requisição.</param>
    /// <param name="rota">Rota desejada.</param>
    /// <param name="httpContent">Conteúdo da requisição.</param>
    /// <exception cref="InvalidOperationException">Exceção lançada quando ocorre um erro ao fazer a requisição.</exception>
    protected virtual async Task<string> RequestBuilderAsync(HttpMethod metodo, string? rota = null, HttpContent? httpContent = null)
    {
        // The full address is built from BaseAddress plus Endpoint at call time, so how the base
        // URL ends and how Endpoint starts must fit together; joining them and the route is left
        // to RouteFormatter.
        var rotaFormatada = RouteFormatter.Format($"{_httpClient.BaseAddress}{Endpoint}", rota);
        
        try
        {
            // A new request message is built per call because HttpClient does not allow the same
            // message to be sent twice.
            var request = new HttpRequestMessage
            {
                Method = metodo,
                RequestUri = new Uri(rotaFormatada),
                Content = httpContent
            };
            // The key is added to each request instead of to DefaultRequestHeaders, so it travels
            // only on calls made through this method.
            request.Headers.Add("x-api-key", _apiKey);

            var response = await _httpClient.SendAsync(request);
                        
            // The body is read before the status check so that a failed call can carry the
            // server's error text in the exception message.
            var responseString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(
                    $"Ocorreu um erro ao fazer a requisição para a rota {rotaFormatada}.\n Erro:\nStatusCode: {(int)response.StatusCode} – {response.ReasonPhrase}\n{responseString}");
            }

            return responseString;
        }
        catch (HttpRequestException e)
        {
            // Only HttpRequestException is wrapped, so callers see an InvalidOperationException
            // for both failed statuses and transport errors, and the original stack is lost. A
            // timeout surfaces as a TaskCanceledException and is not wrapped.
            throw new InvalidOperationException(e.Message);
        }
    }

    /// <summary>
    ///     Transforma um objeto em HttpContent.
    /// </summary>
    /// <param name="obj">Objeto a ser convertido.</param>
    /// <exception cref="Exception">Exceção lançada caso ocorra um erro ao converter o objeto para HttpContent.</exception>
    protected HttpContent ConvertObjectToHttpContent(object obj)
    {
        // Null properties are left out of the JSON, so the server cannot tell a property set to
        // null from one that was not sent. Reference loops are dropped instead of throwing.
        var settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };
        // DateOnly values go through the project's own converter so every request body formats
        // them the same way.
        settings.Converters.Add(new DateOnlyConverter());
        try
        {
            var json = JsonConvert.SerializeObject(obj, settings);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            // The original exception is written to the console and then replaced, so callers get
            // only a generic message with no inner exception.
            throw new Exception("Ocorreu um erro ao converter objeto para HttpContent");
        }
    }
}
