/*
 * A field record that names its variety by id only.
 */
namespace Domain.entity
{
    public class Lavoura
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public int IdVariedade { get; set; }
    }
}
