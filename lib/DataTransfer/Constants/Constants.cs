/*
 * Holds the fixed permission codes and the rule that places a packer's production in kilograms
 * into a named band.
 */
namespace Constants
{
    /// <summary>
    /// Permission codes checked with Login.PodeAcessar.
    /// </summary>
    public static class Funcionalidades
    {
        public const int IncluirOrdemDeProducaopacking = 1250;
        public const int AlterarOrdemDeProducaoPacking = 1251;
        public const int ExcluirOrdemDeProducaoPacking = 1252;
        public const int IncluirNotasFiscaisDeSaidaRelacionadasAoSistemaDeProducaoPacking = 1253;
    }

    public static class Constants
    {
        /// <summary>
        /// Bands a packer's production (kg) falls into.
        /// </summary>
        public static class FaixasDeProducaoEmbaladeiras
        {
            /// <summary>
            /// Tests the thresholds from the highest down and returns the first match, so each
            /// amount falls in exactly one band: 950 gives "900 kg ou mais", 650 gives "600 a 899
            /// kg", and 0 or any negative amount gives "Abaixo de 300 kg".
            /// </summary>
            public static string ObterFaixa(decimal producao)
            {
                if (producao >= 900)
                {
                    return "900 kg ou mais";
                }
                if (producao >= 600)
                {
                    return "600 a 899 kg";
                }
                if (producao >= 300)
                {
                    return "300 a 599 kg";
                }
                return "Abaixo de 300 kg";
            }
        }
    }
}
