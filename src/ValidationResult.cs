namespace SOLLATRA.LibCore.Validate;

/// <summary>
///     Representa a resposta padrão da API para todas as rotas.
/// </summary>
public class ValidationResult
{
    /// <summary>
    ///     Indica se a operação foi realizada com sucesso.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    ///     Mensagem retornada pela API.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    ///     Dados retornados pela API (registro, lista de registros, etc.).
    /// </summary>
    public object? Data { get; set; }
}
