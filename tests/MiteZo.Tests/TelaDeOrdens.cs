/*
 * Test double for the orders screen interface: each interface method passes its argument to a
 * matching public delegate field and returns that delegate's result. A test assigns fields to
 * script the dialog outcomes before driving the view model, and the view model only sees the
 * returned values.
 */
using System;
using DataTransfer.DTO;
using MiteZo.Interfaces;

namespace MiteZo.Tests
{
    /// <summary>
    /// The orders screen as its view model sees it. Each test says how the user answers each
    /// dialog; an unset dialog is cancelled.
    /// </summary>
    class TelaDeOrdens : IOrdensDeProducaoPackingUserControl
    {
        /// <summary>
        /// Each default ignores its argument; assigning a lambda that returns true makes the
        /// matching method report the dialog as confirmed.
        /// </summary>
        public Func<OrdemDeProducaoPackingDTO, bool> AoEditarOrdem = _ => false;
        public Func<EntradaDeMateriaPrimaPackingDTO, bool> AoEditarEntrada = _ => false;
        public Func<ExpedicaoPackingDTO, bool> AoEditarExpedicao = _ => false;
        public Func<NotaFiscalDeSaidaDTO, bool> AoEditarNota = _ => false;
        public Func<DescarteDeMateriaPrimaPackingDTO, bool> AoEditarDescartes = _ => false;
        public Func<ConfirmacaoDeEntregaPackingDTO, bool> AoEditarConfirmacao = _ => false;
        /// <summary>
        /// Receives the order id rather than a DTO.
        /// </summary>
        public Func<int, bool> AoConsultarConfirmacoes = _ => false;
        /// <summary>
        /// A test returning an int simulates a typed number, e.g. (n, t) =&gt; n + 1 turns 5 into
        /// 6.
        /// </summary>
        public Func<int, string, int?> AoEditarNumero = (numero, titulo) => null;
        public Func<ParametrosDeCriacaoDePalletsDTO, bool> AoCriarPallets = _ => false;
        public Func<PalletDaProducaoPackingDTO, bool> AoCapturarCaixas = _ => false;

        /// <summary>
        /// Each method reads its field at call time, so reassigning a field between calls changes
        /// later answers.
        /// </summary>
        public bool EditaOrdem(OrdemDeProducaoPackingDTO ordem) => AoEditarOrdem(ordem);
        public bool EditaEntradaDeMateriaPrima(EntradaDeMateriaPrimaPackingDTO entrada) => AoEditarEntrada(entrada);
        public bool EditaExpedicao(ExpedicaoPackingDTO expedicao) => AoEditarExpedicao(expedicao);
        public bool EditaNotaFiscalDeSaida(NotaFiscalDeSaidaDTO nota) => AoEditarNota(nota);
        public bool EditaDescartes(DescarteDeMateriaPrimaPackingDTO descarte) => AoEditarDescartes(descarte);
        public bool EditaConfirmacaoDeEntrega(ConfirmacaoDeEntregaPackingDTO confirmacao) => AoEditarConfirmacao(confirmacao);
        public bool ConsultaConfirmacoesDeEntrega(int idOrdemDeProducao) => AoConsultarConfirmacoes(idOrdemDeProducao);
        public int? EditaNumero(int numero, string titulo) => AoEditarNumero(numero, titulo);
        public bool EditaParametrosDeCriacaoDeNovosPallets(ParametrosDeCriacaoDePalletsDTO parametros) => AoCriarPallets(parametros);
        public bool CapturaCodigosDasCaixas(PalletDaProducaoPackingDTO pallet) => AoCapturarCaixas(pallet);
    }
}
