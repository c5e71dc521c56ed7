namespace SOLLATRA.LibCore.Formatters;

/// <summary>
///     Formatador de rotas da API.
/// </summary>
public static class RouteFormatter
{
    /// <summary>
    ///     Junta o endereço base e a rota com uma única "/".
    /// </summary>
    /// <param name="baseUrl">Endereço base (URL da API mais o endpoint).</param>
    /// <param name="rota">Rota desejada.</param>
    /// <returns>O endereço completo, ou o endereço base quando a rota é nula ou vazia.</returns>
    public static string Format(string baseUrl, string? rota)
    {
        return string.IsNullOrEmpty(rota) ? baseUrl : $"{baseUrl.TrimEnd('/')}/{rota.TrimStart('/')}";
    }
}
