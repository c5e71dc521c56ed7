/*
 * Runs BaseService<Pessoa> end to end against the in-memory API that the Servidor fixture starts
 * once for the whole class. Each test uses its own endpoint path, and the server keys its
 * collections by that path, so Ids start at 1 in every test and records never mix. Lista and
 * Registro check whether Data came back as a JSON array or a single object. The last test checks
 * that error responses, connection failures and null constructor arguments become exceptions.
 */
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using SOLLATRA.LibCore.Services;
using SOLLATRA.LibCore.Validate;

namespace LibCore.Tests;

public class Pessoa
{
    public int Id { get; set; }
    public string Nome { get; set; } = "";
    public DateOnly Nascimento { get; set; }
    public string? Apelido { get; set; }
}

/// <summary>
///     Sobe o stand-in da API em 127.0.0.1, numa porta livre, para os testes da classe.
/// </summary>
public class Servidor : IAsyncLifetime
{
    public const string Chave = "chave-teste";
    /// <summary>
    /// Port 0 lets the system pick a free port, and App.Urls then gives the bound address that
    /// Servico passes on. ApiKey must match the x-api-key value the server checks.
    /// </summary>
    public WebApplication App { get; } = ApiServer.Build(["--urls", "http://127.0.0.1:0", "--ApiKey", Chave]);
    public Task InitializeAsync() => App.StartAsync();
    public Task DisposeAsync() => App.DisposeAsync().AsTask();
}

public class BaseServiceTests(Servidor servidor) : IClassFixture<Servidor>
{
    private BaseService<Pessoa> Servico(string endpoint, string chave = Servidor.Chave) =>
        new(endpoint, servidor.App.Urls.First(), chave);

    private static JArray Lista(ValidationResult? resultado) => Assert.IsType<JArray>(resultado?.Data);
    private static JObject Registro(ValidationResult? resultado) => Assert.IsType<JObject>(resultado?.Data);
    /// <summary>
    /// Id 0 makes the server assign the highest existing Id plus one, while a non-zero Id picks the
    /// record to replace in the update tests.
    /// </summary>
    private static Pessoa Nova(string nome, int id = 0) => new() { Id = id, Nome = nome, Nascimento = new DateOnly(1990, 5, 17) };

    [Fact]
    public async Task ListaTodos()
    {
        var servico = Servico("api/Lista");
        await servico.CreateManyAsync([Nova("Ana"), Nova("Bia")]);

        var resultado = await servico.GetAllAsync();

        Assert.True(resultado!.IsValid);
        // The order is Ana, Bia because the server keeps records sorted by Id.
        Assert.Equal(["Ana", "Bia"], Lista(resultado).Select(p => (string)p["Nome"]!));
    }

    [Fact]
    public async Task ConsultaPorFiltro()
    {
        var servico = Servico("api/Filtro");
        // The & and + check that the lambda survives URL encoding, since the server reads it from
        // the lambda query parameter. Ids come out as Ana 1, Tom 2, Bia 3, which is why 2 is
        // expected below.
        await servico.CreateManyAsync([Nova("Ana"), Nova("Tom & Jerry+"), Nova("Bia")]);

        var todos = await servico.GetAllByFilterAsync("p => p.Nome == \"Tom & Jerry+\"");
        // A different parameter name is used here, because the server's pattern only needs the
        // same name on both sides of the arrow.
        var um = await servico.GetByFilterAsync("x => x.Nome == \"Tom & Jerry+\"");

        Assert.Equal(2, (int)Assert.Single(Lista(todos))["Id"]!);
        Assert.Equal(2, (int)Registro(um)["Id"]!);
    }

    [Fact]
    public async Task ObtemPorId()
    {
        var servico = Servico("api/PorId");
        await servico.CreateManyAsync([Nova("Ana"), Nova("Bia")]);

        Assert.Equal("Bia", (string)Registro(await servico.GetByIdAsync(2))["Nome"]!);
    }

    [Fact]
    public async Task CriaUmEVarios()
    {
        var servico = Servico("api/Criar");

        var criado = Registro(await servico.CreateAsync(Nova("Ana")));
        var varios = Lista(await servico.CreateManyAsync([Nova("Bia"), Nova("Caio")]));

        var lido = Registro(await servico.GetByIdAsync((int)criado["Id"]!));
        // The stored date must be exactly this text, so Nascimento has to be sent in yyyy-MM-dd
        // form.
        Assert.Equal("1990-05-17", (string)lido["Nascimento"]!);
        // Apelido is null and must be left out of the JSON entirely, not written as null.
        Assert.False(lido.ContainsKey("Apelido"));
        // varios[1] is Caio, which gets Id 3 after Ana 1 and Bia 2.
        Assert.Equal("Caio", (string)Registro(await servico.GetByIdAsync((int)varios[1]["Id"]!))["Nome"]!);
    }

    [Fact]
    public async Task AtualizaUmEVarios()
    {
        var servico = Servico("api/Atualizar");
        await servico.CreateManyAsync([Nova("Ana"), Nova("Bia")]);

        await servico.UpdateAsync(Nova("Ana Maria", 1));
        Assert.Equal("Ana Maria", (string)Registro(await servico.GetByIdAsync(1))["Nome"]!);

        var atualizados = await servico.UpdateManyAsync([Nova("Ana Paula", 1), Nova("Beatriz", 2)]);
        Assert.Equal(2, Lista(atualizados).Count);
        Assert.Equal(["Ana Paula", "Beatriz"], Lista(await servico.GetAllAsync()).Select(p => (string)p["Nome"]!));
    }

    [Fact]
    public async Task ExcluiUmEVarios()
    {
        var servico = Servico("api/Excluir");
        await servico.CreateManyAsync([Nova("Ana"), Nova("Bia"), Nova("Caio")]);

        await servico.DeleteAsync(1);
        Assert.Equal(2, Lista(await servico.GetAllAsync()).Count);

        // Only 2 and 3 exist, and the server returns only the records it removed, so 99 is skipped
        // and the count is 2.
        Assert.Equal(2, Lista(await servico.DeleteManyAsync([2, 3, 99])).Count);
        Assert.Empty(Lista(await servico.GetAllAsync()));
    }

    [Fact]
    public async Task FalhasViramExcecoes()
    {
        // A wrong key gets a 401, and the message must name both the full route and the status.
        var chaveErrada = await Assert.ThrowsAsync<InvalidOperationException>(() => Servico("api/Falhas", "errada").GetAllAsync());
        Assert.Contains("/api/Falhas/GetAll", chaveErrada.Message);
        Assert.Contains("401", chaveErrada.Message);

        var inexistente = await Assert.ThrowsAsync<InvalidOperationException>(() => Servico("api/Falhas").GetByIdAsync(99));
        Assert.Contains("404", inexistente.Message);
        Assert.Contains("Registro 99 não encontrado.", inexistente.Message);

        // Nothing should answer on port 1, so a failed connection must also come out as
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new BaseService<Pessoa>("api/Falhas", "http://127.0.0.1:1", Servidor.Chave).GetAllAsync());
        // A null URL or key must be rejected in the constructor, before any request is made.
        Assert.Throws<ArgumentNullException>(() => new BaseService<Pessoa>("api/Falhas", null!, Servidor.Chave));
        Assert.Throws<ArgumentNullException>(() => new BaseService<Pessoa>("api/Falhas", servidor.App.Urls.First(), null!));
    }
}
