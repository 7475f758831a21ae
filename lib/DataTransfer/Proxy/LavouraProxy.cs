namespace DataTransfer.Proxy
{
    /// <summary>
    /// A field to harvest, as listed by the agricultural planning service.
    /// </summary>
    public class LavouraProxy
    {
        public int Id { get; set; }
        public int IdCultura { get; set; }
        public string AnoESafra { get; set; }
        public string NomeDaFazenda { get; set; }
        public string CodigoENomeDoTalhao { get; set; }
    }
}
