// Stand-in for the REST API that BaseService<T> calls: an in-memory ASP.NET Core minimal API for
// tests and local runs, not the real API. Every route answers { isValid, message, data }.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

ApiServer.Build(args).Run();

public static class ApiServer
{
    /// <summary>
    ///     Monta a API a partir dos argumentos (--urls, --ApiKey).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var colecoes = new Dictionary<string, SortedDictionary<int, JsonObject>>();
        var opcoes = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

        app.Run(async ctx =>
        {
            if ((string?)ctx.Request.Headers["x-api-key"] is not { } chave || chave != app.Configuration["ApiKey"])
            {
                await Resposta(401, "Chave de API inválida.").ExecuteAsync(ctx);
                return;
            }

            var caminho = ctx.Request.Path.Value!.Trim('/');
            var corte = caminho.LastIndexOf('/');
            var colecao = caminho[..Math.Max(corte, 0)];
            var rota = caminho[(corte + 1)..];
            int? id = int.TryParse(rota, out var numero) ? numero : null;
            var texto = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var corpo = texto == "" ? null : JsonNode.Parse(texto, opcoes);
            var filtro = Filtro(ctx.Request.Query["lambda"]);
            IResult resultado;

            lock (colecoes)
            {
                if (!colecoes.TryGetValue(colecao, out var registros))
                    colecoes[colecao] = registros = new();

                JsonObject Gravar(JsonNode? no)
                {
                    var registro = no!.AsObject();
                    if (Id(registro) == 0)
                        registro["Id"] = registros.Keys.LastOrDefault() + 1;
                    return registros[Id(registro)] = registro;
                }

                JsonObject? Substituir(JsonNode? no) =>
                    registros.ContainsKey(Id(no!)) ? registros[Id(no!)] = no!.AsObject() : null;

                JsonObject? Remover(int chaveRegistro) => registros.Remove(chaveRegistro, out var registro) ? registro : null;

                IResult Um(JsonObject? registro, string mensagem) =>
                    registro is null ? Resposta(404, mensagem) : Resposta(200, "OK", registro);

                var naoEncontrado = $"Registro {id ?? (corpo as JsonObject)?["Id"]} não encontrado.";
                resultado = (ctx.Request.Method, rota) switch
                {
                    ("POST", "GetAllByFilter" or "GetByFilter") when filtro is null => Resposta(400, "Lambda não reconhecida."),
                    ("GET", "GetAll") => Resposta(200, "OK", registros.Values.ToList()),
                    ("POST", "GetAllByFilter") => Resposta(200, "OK", registros.Values.Where(filtro!).ToList()),
                    ("POST", "GetByFilter") => Um(registros.Values.FirstOrDefault(filtro!), "Nenhum registro atende ao filtro."),
                    ("GET", _) when id is not null => Um(registros.GetValueOrDefault(id.Value), naoEncontrado),
                    ("DELETE", _) when id is not null => Um(Remover(id.Value), naoEncontrado),
                    ("POST", "Create") => Resposta(200, "OK", Gravar(corpo)),
                    ("POST", "CreateMany") => Resposta(200, "OK", corpo!.AsArray().Select(Gravar).ToList()),
                    ("PUT", "Update") => Um(Substituir(corpo), naoEncontrado),
                    ("PUT", "UpdateMany") => Resposta(200, "OK", corpo!.AsArray().Select(Substituir).OfType<JsonObject>().ToList()),
                    ("DELETE", "DeleteMany") => Resposta(200, "OK", corpo!.AsArray().Select(no => Remover((int)no!)).OfType<JsonObject>().ToList()),
                    _ => Resposta(404, "Rota não encontrada."),
                };
            }

            await resultado.ExecuteAsync(ctx);
        });
        return app;
    }

    private static int Id(JsonNode registro) => (int?)registro["Id"] ?? 0;

    private static IResult Resposta(int status, string mensagem, object? dados = null) =>
        Results.Json(new { isValid = status == 200, message = mensagem, data = dados }, statusCode: status);

    /// <summary>
    ///     Lê uma lambda da forma "p => p.Prop == valor" (texto entre aspas, número ou true/false).
    /// </summary>
    private static Func<JsonObject, bool>? Filtro(string? lambda)
    {
        var partes = Regex.Match(lambda ?? "", @"^\s*(\w+)\s*=>\s*\1\.(\w+)\s*==\s*(.+?)\s*$");
        try
        {
            if (partes.Success && JsonNode.Parse(partes.Groups[3].Value) is JsonValue valor)
                return registro => JsonNode.DeepEquals(registro[partes.Groups[2].Value], valor);
        }
        catch (JsonException)
        {
        }
        return null;
    }
}
