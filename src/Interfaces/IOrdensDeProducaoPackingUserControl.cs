/*
 * Declares the dialog contracts the production-order screens depend on, which keeps screen logic
 * apart from the forms that ask the user for data. Each method receives the DTO, list or number to
 * show and hands the user's answer back as a Boolean, a nullable Int32 or the chosen item.
 */
using DataTransfer.DTO;
using System;
using System.Collections.Generic;

namespace MiteZo.Interfaces
{
    public interface IOrdemDeProducaoPackingView
    {
        Nullable<Int32> SelecionaCliente(List<ClienteFornecedorDTO> clientes);

        DataTransfer.Proxy.LavouraProxy SelecionaLavoura(List<DataTransfer.Proxy.LavouraProxy> lavouras);

        Boolean EditaFichaTecnica(FichaTecnicaPackingDTO ficha, Boolean isModoConsulta);
    }

    public interface IOrdensDeProducaoPackingUserControl
    {
        Boolean EditaOrdem(OrdemDeProducaoPackingDTO ordem);

        Boolean EditaEntradaDeMateriaPrima(EntradaDeMateriaPrimaPackingDTO entrada);

        Boolean EditaExpedicao(ExpedicaoPackingDTO expedicao);

        Boolean EditaNotaFiscalDeSaida(NotaFiscalDeSaidaDTO nota);

        Boolean EditaDescartes(DescarteDeMateriaPrimaPackingDTO descarte);

        Boolean EditaConfirmacaoDeEntrega(ConfirmacaoDeEntregaPackingDTO confirmacao);

        Boolean ConsultaConfirmacoesDeEntrega(Int32 idOrdemDeProducao);

        Nullable<Int32> EditaNumero(Int32 numero, String titulo);

        Boolean EditaParametrosDeCriacaoDeNovosPallets(ParametrosDeCriacaoDePalletsDTO parametros);

        Boolean CapturaCodigosDasCaixas(PalletDaProducaoPackingDTO pallet);
    }

    /// <summary>
    /// A narrower contract with two Boolean calls, one taking pallet-creation parameters and one
    /// taking a single pallet.
    /// </summary>
    public interface IRegistroDaProducaoView
    {
        Boolean CriaPallets(ParametrosDeCriacaoDePalletsDTO parametros);

        Boolean Bipagem(PalletDaProducaoPackingDTO pallet);
    }
}
