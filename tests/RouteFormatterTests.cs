/*
 * Checks that RouteFormatter.Format joins base and route with exactly one slash, whichever side
 * already has one, and returns the base unchanged when the route is null.
 */
using SOLLATRA.LibCore.Formatters;

namespace LibCore.Tests;

public class RouteFormatterTests
{
    [Theory]
    [InlineData("http://h/api/Clientes", "GetAll", "http://h/api/Clientes/GetAll")]
    [InlineData("http://h/api/Clientes/", "GetAll", "http://h/api/Clientes/GetAll")]
    [InlineData("http://h/api/Clientes", "/5", "http://h/api/Clientes/5")]
    [InlineData("http://h/api/Clientes", null, "http://h/api/Clientes")]
    public void JuntaBaseERotaComUmaBarra(string baseUrl, string? rota, string esperado)
    {
        Assert.Equal(esperado, RouteFormatter.Format(baseUrl, rota));
    }
}
