// Exemplo de uso de BaseService<T>: dotnet run --project example -- <url da API> <chave>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLLATRA.LibCore.Services;

// The endpoint is the first argument, followed by the API address and key taken from the command
// line.
var servico = new BaseService<Cliente>("api/Clientes", args[0], args[1]);

Escrever(await servico.CreateManyAsync([new Cliente { Nome = "Ana", Nascimento = new DateOnly(1990, 5, 17) },
                                        new Cliente { Nome = "Bruno", Nascimento = new DateOnly(1985, 11, 2) }]));
Escrever(await servico.GetAllAsync());
// The filter travels as lambda text, so the string inside it needs escaped quotes.
var encontrado = await servico.GetByFilterAsync("c => c.Nome == \"Bruno\"");
Escrever(encontrado);
// Data is typed object, so the matched record arrives as a JObject and is turned back into a
// Cliente to keep its Id for the update and delete below.
var cliente = ((JObject)encontrado!.Data!).ToObject<Cliente>()!;
cliente.Nome = "Bruno Souza";
Escrever(await servico.UpdateAsync(cliente));
Escrever(await servico.DeleteAsync(cliente.Id));

static void Escrever(object? resultado) => Console.WriteLine(JsonConvert.SerializeObject(resultado));

public class Cliente
{
    public int Id { get; set; }
    public string Nome { get; set; } = "";
    public DateOnly Nascimento { get; set; }
}
