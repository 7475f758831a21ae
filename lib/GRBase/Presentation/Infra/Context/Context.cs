namespace Presentation.Infra.Context
{
    /// <summary>Facts about the running program that reports print.</summary>
    public static class Context
    {
        public static string NomeDoAplicativo { get; set; } = "MiteZo";
    }
}
