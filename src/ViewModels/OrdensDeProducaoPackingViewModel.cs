/*
 * Runs a screen for packing-house production orders. A tree of packing houses, years and months
 * decides which orders are listed. Choosing exactly one order fetches it and fills every detail
 * grid, and the public actions open dialogs through the view, call REST endpoints, and then patch
 * or reload that state. Selecting a tree node reloads the order list through
 * atualizaListaDeOrdens. Setting OrdensSelecionadas to a single order runs recuperaOrdem and then
 * carregaOrdem, which clears all collections and rebuilds them from the fetched Ordem and
 * Embaladeiras. Many actions end with AtualizaDetalhesDaOrdem to repeat that fetch and rebuild,
 * while the pallet actions edit the loaded groups in place and refresh each group's total row.
 */
using DataTransfer.DTO;
using GRBase;
using GRBase.BusinessRules;
using GRBase.Interfaces;
using GRBase.viewModel;
using MiteZo.Builders;
using MiteZo.Interfaces;
using Newtonsoft.Json;
using PdfUtility;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Facilities.Caches;
using Facilities.classes;
using Presentation.Infra.Collections;
using Constants;
using Infra.TypeExtension;
using Constants.VO;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    /// <summary>
    /// Holds the tree, the order list, the current selection and the grids of the one loaded order
    /// as state shared by every method below. The nested row classes wrap DTO objects and read them
    /// each time a property is read. A NotifyAll on a row therefore lets bound grids show the DTO's
    /// current values without rebuilding the row.
    /// </summary>
    public class OrdensDeProducaoPackingViewModel : VmBase
    {
        /// <summary>
        /// Row of the order list wrapping one summary DTO from the list endpoint. ExcluiOrdens
        /// removes that same DTO object from the fetched list, and adapta writes edited header
        /// values into it.
        /// </summary>
        public class OrdemDeProducaoVM : VmBase
        {
            public OrdensDeProducaoPackingDTO.OrdemDTO Ordem { get; }

            public int? Id => Ordem.Id;

            public DateTime? Data => Ordem.Data;

            public string Cliente => Ordem.NomeDoCliente;

            #region Construtores 

            public OrdemDeProducaoVM() { }

            public OrdemDeProducaoVM(OrdensDeProducaoPackingDTO.OrdemDTO ordem)
            {
                Ordem = ordem;
            }

            #endregion
        }

        /// <summary>
        /// Header of the loaded order, built by carregaOrdem from the full order DTO; every
        /// property reads the DTO when accessed. For a FichaTecnica1 with Id 7 and Descricao Caixa,
        /// DescricaoFicha1 reads Ficha 7 - Caixa.
        /// </summary>
        public class CabecalhoDaOrdemVM : VmBase
        {
            public OrdemDeProducaoPackingDTO Ordem { get; }

            public int? Id => Ordem.Id;

            public string PackingHouse => Ordem.NomeDaPackingHouse;

            public string Cliente => Ordem.NomeDoCliente;

            public DateTime Data => Ordem.DataDeLancamento;

            public string Produto => Ordem.NomeDoProduto;

            public string Origem => Ordem.Origem;

            public string DescricaoFicha1 => $"Ficha {Ordem.FichaTecnica1.Id} - {Ordem.FichaTecnica1.Descricao}";

            public string DescricaoFicha2 => $"Ficha {Ordem.FichaTecnica2.Id} - {Ordem.FichaTecnica2.Descricao}";

            public string DescricaoFicha3 => $"Ficha {Ordem.FichaTecnica3.Id} - {Ordem.FichaTecnica3.Descricao}";


            #region Construtores 

            public CabecalhoDaOrdemVM() { }

            public CabecalhoDaOrdemVM(OrdemDeProducaoPackingDTO ordem)
            {
                Ordem = ordem;
            }

            #endregion
        }

        /// <summary>
        /// Rows shown in the order list. atualizaListaDeOrdens clears and refills them from the
        /// private ordens DTO, and ExcluiOrdens removes each deleted order from both so the two
        /// lists stay in step.
        /// </summary>
        public ExtendedObservableCollection<OrdemDeProducaoVM> Ordens { get; } = new ExtendedObservableCollection<OrdemDeProducaoVM>();
        public ExtendedObservableCollection<EntradaDeMateriaPrimaVM> EntradasDeMateriaPrimaVM { get; } = new ExtendedObservableCollection<EntradaDeMateriaPrimaVM>();

        /// <summary>
        /// One grid per technical sheet of the loaded order. carregaOrdem refills each one and
        /// raises the matching IsFichaTecnica1Visivel to IsFichaTecnica3Visivel property after
        /// filling it.
        /// </summary>
        public ExtendedObservableCollection<ItemDeFichaTecnicaVM> FichaTecnica1VM { get; } = new ExtendedObservableCollection<ItemDeFichaTecnicaVM>();
        public ExtendedObservableCollection<ItemDeFichaTecnicaVM> FichaTecnica2VM { get; } = new ExtendedObservableCollection<ItemDeFichaTecnicaVM>();
        public ExtendedObservableCollection<ItemDeFichaTecnicaVM> FichaTecnica3VM { get; } = new ExtendedObservableCollection<ItemDeFichaTecnicaVM>();

        /// <summary>
        /// Packers of the loaded order, split across two columns by carregaOrdem.
        /// EmbaladeirasSelecionadas is kept in step with their IsSelecionado flags through
        /// OnSelecionadoChanged and is read when printing packer labels.
        /// </summary>
        public ExtendedObservableCollection<EmbaladeiraVM> EmbaladeirasColuna1VM { get; } = new ExtendedObservableCollection<EmbaladeiraVM>();
        public ExtendedObservableCollection<EmbaladeiraVM> EmbaladeirasColuna2VM { get; } = new ExtendedObservableCollection<EmbaladeiraVM>();
        public List<EmbaladeiraVM> EmbaladeirasSelecionadas { get; } = new List<EmbaladeiraVM>();

        /// <summary>
        /// One group per technical-sheet description, each ending with its own total row. The
        /// pallet actions work on these rows, and obtemPalletsSelecionados gathers the checked ones
        /// across all groups.
        /// </summary>
        public ExtendedObservableCollection<GrupoDePalletsProduzidosVM> GruposDePalletsProduzidosVM { get; } = new ExtendedObservableCollection<GrupoDePalletsProduzidosVM>();

        public ExtendedObservableCollection<ProducaoPorEmbaladeiraVM> ProducaoDasEmbaladeirasVM { get; } = new ExtendedObservableCollection<ProducaoPorEmbaladeiraVM>();

        public ExtendedObservableCollection<MovimentoDeEmbalagemVM> MovimentosDeEmbalagensVM { get; } = new ExtendedObservableCollection<MovimentoDeEmbalagemVM>();

        public ExtendedObservableCollection<ExpedicaoVM> ExpedicoesVM { get; } = new ExtendedObservableCollection<ExpedicaoVM>();

        /// <summary>
        /// Filled by the OnSelecionadoChanged handlers wired in carregaOrdem and cleared together
        /// with the grids. ExportaNotaDeRemessaParaPdf requires exactly one entry here.
        /// </summary>
        public List<ExpedicaoVM> ExpedicoesSelecionadas { get; } = new List<ExpedicaoVM>();

        public ExtendedObservableCollection<PalletConfirmadoVM> PalletsConfirmadosVM { get; } = new ExtendedObservableCollection<PalletConfirmadoVM>();

        public ExtendedObservableCollection<NotaVM> EmissaoDeNotasVM { get; } = new ExtendedObservableCollection<NotaVM>();

        /// <summary>
        /// Holds the raw-material balance row. carregaOrdem and RemoveEntradaDeMateriaPrima each
        /// clear it and add a fresh row over the live entry collection.
        /// </summary>
        public ExtendedObservableCollection<TotalizacaoDeMateriaPrimaVM> TotalizacoesDeMateriaPrimaVM { get; } = new ExtendedObservableCollection<TotalizacaoDeMateriaPrimaVM>();


        /// <summary>
        /// Row of the raw-material entries grid. Its members are virtual so that
        /// SumarioDeEntradaDeMateriaPrimaVM can reuse the same columns for a total line.
        /// </summary>
        public class EntradaDeMateriaPrimaVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.EntradaDeMateriaPrimaDTO Entrada { get; }

            public virtual int? Id => Entrada.Id;

            public virtual string Origem => Entrada.NomeLavouraDeOrigem;

            public virtual int? NumeroDeContentores => Entrada.NumeroDeContentores;

            public virtual decimal? PesoMedioPorContentor => Entrada.PesoMedioPorContentor;

            public virtual int? PesoLiquidoTotal => Entrada.PesoLiquidoTotal;

            public virtual DateTime? DataDeLancamento => Entrada.DataDeLancamento.ToUtc();

            #region Construtores 

            public EntradaDeMateriaPrimaVM() { }

            public EntradaDeMateriaPrimaVM(OrdemDeProducaoPackingDTO.EntradaDeMateriaPrimaDTO entrada)
            {
                Entrada = entrada;
            }

            #endregion
        }


        /// <summary>
        /// Total line over a collection of entry rows. It keeps the collection itself, so every
        /// read recomputes from the entries present at that moment.
        /// </summary>
        public class SumarioDeEntradaDeMateriaPrimaVM : EntradaDeMateriaPrimaVM
        {
            private readonly ExtendedObservableCollection<EntradaDeMateriaPrimaVM> entradas;
            /// <summary>
            /// Leaves out the collection's last element when summing. With rows of 10 and 20
            /// containers followed by a last element, NumeroDeContentores reads 30. On an empty
            /// collection Take receives -1 and yields nothing, so the sums are 0, and Sum skips
            /// null values.
            /// </summary>
            private List<EntradaDeMateriaPrimaVM> baseDeCalculo => entradas.Take(entradas.Count - 1).ToList();

            public override int? Id => null;

            public override string Origem => "TOTAL";

            public override int? NumeroDeContentores => baseDeCalculo.Sum(e => e.NumeroDeContentores);

            /// <summary>
            /// With a PesoLiquidoTotal of 3000 over 20 containers, the average is 150.
            /// </summary>
            public override decimal? PesoMedioPorContentor
            {
                get
                {
                    decimal? media;
                    var soma = NumeroDeContentores;
                    var pesoLiquidoTotal = PesoLiquidoTotal;
                    // A null weight gives a null average. A null count fails in the cast and a
                    // count of zero divides by zero; the catch turns either into 0.
                    try
                    {
                        media = (decimal?)pesoLiquidoTotal / (decimal)soma;
                    }
                    catch
                    {
                        media = 0;
                    }
                    return media;
                }
            }

            public override int? PesoLiquidoTotal => baseDeCalculo.Sum(e => e.PesoLiquidoTotal);

            public override DateTime? DataDeLancamento => null;

            #region Construtores 

            public SumarioDeEntradaDeMateriaPrimaVM(ExtendedObservableCollection<EntradaDeMateriaPrimaVM> entradas)
            {
                this.entradas = entradas;
            }

            #endregion
        }


        /// <summary>
        /// Balance of raw material for the loaded order: the sum of all entry net weights minus the
        /// packing discard. With entries of 1000 and 500 and a packing discard of 200, Totalizacao
        /// is 1300. A null entry weight counts as 0, and a null descartes object gives a discard of
        /// 0.
        /// </summary>
        public class TotalizacaoDeMateriaPrimaVM : VmBase
        {
            /// <summary>
            /// References the collection it was given. carregaOrdem passes the live
            /// EntradasDeMateriaPrimaVM, so rows added to or removed from that collection show up
            /// on the next read of the totals.
            /// </summary>
            private readonly IEnumerable<EntradaDeMateriaPrimaVM> entradas;
            private readonly DescarteDeMateriaPrimaVM descartes;

            public decimal? EntradasTotais => 
                entradas?.Sum(e => (decimal) e.PesoLiquidoTotal.GetValueOrDefault()) ?? 0;

            public decimal? DescartesTotais =>
                descartes?.DescarteDeEmbalamento ?? 0;

            public decimal? Totalizacao => 
                EntradasTotais.GetValueOrDefault() - DescartesTotais.GetValueOrDefault();

            public TotalizacaoDeMateriaPrimaVM(IEnumerable<EntradaDeMateriaPrimaVM> entradas, 
                DescarteDeMateriaPrimaVM descartes)
            {
                this.entradas = entradas ?? Enumerable.Empty<EntradaDeMateriaPrimaVM>();
                this.descartes = descartes;
            }
        }


        /// <summary>
        /// Row of a technical-sheet grid, showing the stock item's id and name together with the
        /// item's quantity on the sheet.
        /// </summary>
        public class ItemDeFichaTecnicaVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.ItemDTO Item { get; }

            public int Id => Item.ItemDeEstoque.Id;

            public decimal Quantidade => Item.Quantidade;

            public string Produto => Item.ItemDeEstoque.Nome;

            #region Construtores 

            public ItemDeFichaTecnicaVM() { }

            public ItemDeFichaTecnicaVM(OrdemDeProducaoPackingDTO.ItemDTO item)
            {
                Item = item;
            }

            #endregion
        }


        /// <summary>
        /// Selectable packer row. A change of IsSelecionado is reported through
        /// OnSelecionadoChanged, which carregaOrdem wires to
        /// AdicionarOuRemoverSelecaoDeEmbaladeiras.
        /// </summary>
        public class EmbaladeiraVM : VmBase

        {
            public event Action<EmbaladeiraVM, bool> OnSelecionadoChanged;

            public EmbaladeiraDTO Embaladeira { get; }

            public virtual int Id => Embaladeira.Id;

            public virtual string NomeDaEmbaladeira => Embaladeira.Nome;

            private bool isSelecionado;
            public bool IsSelecionado
            {
                get { return isSelecionado; }
                set
                {
                    // Returning on an unchanged value keeps the event from firing. This matters
                    // because the handler toggles membership: a repeated true would otherwise
                    // remove a packer that is still checked.
                    if (isSelecionado == value)
                    {
                        return;
                    }
                    isSelecionado = value;
                    Notify();

                    Notify(nameof(IsSelecionado));
                    OnSelecionadoChanged?.Invoke(this, isSelecionado);
                }
            }

            #region Construtores 

            public EmbaladeiraVM() { }

            public EmbaladeiraVM(EmbaladeiraDTO embaladeira)
            {
                Embaladeira = embaladeira;
            }

            #endregion
        }

        /// <summary>
        /// Row of a confirmed pallet for the invoice step. Its IsSelecionado raises no selection
        /// event, and GeraNotaFiscalDeSaida reads the flags directly from PalletsConfirmadosVM.
        /// </summary>
        public class PalletConfirmadoVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.PalletDaProducaoDTO Pallet { get; }

            public int Id => Pallet.Id;

            public int NumeroDoPallet => Pallet.NumeroDoPallet;

            public string DescricaoDaFichaTecnica => Pallet.DescricaoDaFichaTecnica;

            public decimal Volume => Pallet.Volume;

            public int Caixas => Pallet.Caixas;

            /// <summary>
            /// IsProblemaNaConfirmacao true gives the not-confirmed text, and false gives the
            /// confirmed one.
            /// </summary>
            public string Confirmacao => Pallet.IsProblemaNaConfirmacao ? "Não confirmado - com problemas" : "Confirmado - sem problemas";

            /// <summary>
            /// Null while the pallet has no dispatch note. GeraNotaFiscalDeSaida refuses pallets
            /// that already have one and sets NotaFiscalDeRemessa on each pallet it invoices.
            /// </summary>
            public string NumeroDaNotaFiscalDeRemessa => Pallet.NotaFiscalDeRemessa?.Numero;

            private bool isSelecionado;

            public bool IsSelecionado
            {
                get { return isSelecionado; }
                set
                {
                    if (isSelecionado == value)
                    {
                        return;
                    }
                    isSelecionado = value;
                    Notify();
                }
            }

            #region constructors

            public PalletConfirmadoVM() { }

            public PalletConfirmadoVM(OrdemDeProducaoPackingDTO.PalletDaProducaoDTO pallet)
            {
                Pallet = pallet;
            }

            #endregion
        }

        /// <summary>
        /// A titled group of produced pallets. Its constructor ends the Pallets list with a
        /// SumarioDePalletsProduzidosVM that reads the same list.
        /// </summary>
        public class GrupoDePalletsProduzidosVM : VmBase
        {
            public string Titulo { get; }
            public ExtendedObservableCollection<PalletProduzidoVM> Pallets { get; } = new ExtendedObservableCollection<PalletProduzidoVM>();

            #region construtores

            public GrupoDePalletsProduzidosVM(string titulo, List<OrdemDeProducaoPackingDTO.PalletDaProducaoDTO> pallets)
            {
                Titulo = titulo;
                foreach (var pallet in pallets)
                {
                    Pallets.AddItem(new PalletProduzidoVM(this, pallet));
                }
                // The total row is added after the pallet rows and reads the same collection, so
                // later inserts, removals and edits change its sums without rebuilding it. The
                // pallet actions reach it through Pallets.Last() to refresh it.
                Pallets.AddItem(new SumarioDePalletsProduzidosVM(Pallets));
            }

            #endregion
        }

        /// <summary>
        /// Row of a produced pallet. It keeps a reference to its group so that actions can remove
        /// the row from the group and refresh the group's total row.
        /// </summary>
        public class PalletProduzidoVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.PalletDaProducaoDTO Pallet { get; }

            public GrupoDePalletsProduzidosVM Grupo { get; }

            private bool isSelecionado;
            public virtual bool IsSelecionado
            {
                get { return isSelecionado; }
                set
                {
                    if (isSelecionado == value)
                    {
                        return;
                    }
                    isSelecionado = value;
                    Notify();
                }
            }
            public virtual string NumeroDoPallet => Pallet.NumeroDoPallet.ToString();
            public virtual decimal Volume => Pallet.Volume;
            public virtual int Caixas => Pallet.Caixas;
            public virtual bool IsTotal => false;
            public virtual bool IsCheckBoxVisivel => true;

            #region Construtores 

            public PalletProduzidoVM() { }

            public PalletProduzidoVM(GrupoDePalletsProduzidosVM grupo, OrdemDeProducaoPackingDTO.PalletDaProducaoDTO pallet)
            {
                Grupo = grupo;
                Pallet = pallet;
            }

            #endregion

            /// <summary>
            /// Copies the five fields shown in the grid from a freshly fetched pallet into the DTO
            /// this row wraps, then calls NotifyAll. CapturaCodigosDasCaixas calls it after the
            /// box-code dialog is confirmed.
            /// </summary>
            public void Atualiza(PalletDaProducaoPackingDTO pallet)
            {
                Pallet.Id = pallet.Id;
                Pallet.NumeroDoPallet = pallet.NumeroDoPallet;
                Pallet.Volume = pallet.Volume;
                Pallet.Caixas = pallet.Caixas;
                Pallet.DescricaoDaFichaTecnica = pallet.DescricaoDaFichaTecnica;
                NotifyAll();
            }
        }

        /// <summary>
        /// Total row of a pallet group. Its IsSelecionado override has only a getter that returns
        /// false, and its checkbox is hidden, so obtemPalletsSelecionados never picks it up.
        /// </summary>
        public class SumarioDePalletsProduzidosVM : PalletProduzidoVM
        {
            /// <summary>
            /// The group's own Pallets collection, held by reference, so each read sees the group's
            /// current rows.
            /// </summary>
            private readonly IEnumerable<PalletProduzidoVM> pallets;

            public override bool IsSelecionado => false;
            public override string NumeroDoPallet => "TOTAL";
            /// <summary>
            /// The sums read the group's current rows, leaving out this total row.
            /// </summary>
            public override decimal Volume => pallets.Where(p => !p.IsTotal).Sum(p => p.Volume);
            public override int Caixas => pallets.Where(p => !p.IsTotal).Sum(p => p.Caixas);
            public override bool IsTotal => true;
            public override bool IsCheckBoxVisivel => false;

            #region Constructors

            public SumarioDePalletsProduzidosVM() { }

            public SumarioDePalletsProduzidosVM(IEnumerable<PalletProduzidoVM> pallets)
            {
                this.pallets = pallets;
            }

            #endregion
        }

        /// <summary>
        /// Row of one packer's output. FaixaDeProducao passes the output quantity to
        /// FaixasDeProducaoEmbaladeiras.ObterFaixa to get its band text.
        /// </summary>
        public class ProducaoPorEmbaladeiraVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.ProducaoPorEmbaladeiraDTO Producao { get; }

            public int Id => Producao.IdEmbaladeira;

            public string Nome => Producao.NomeDoFuncionario;

            public decimal QuantidadeDaProducao => Producao.Producao;

            public string FaixaDeProducao => Constants.Constants.FaixasDeProducaoEmbaladeiras.ObterFaixa(Producao.Producao);

            #region construtores

            public ProducaoPorEmbaladeiraVM() { }

            public ProducaoPorEmbaladeiraVM(OrdemDeProducaoPackingDTO.ProducaoPorEmbaladeiraDTO producao)
            {
                Producao = producao;
            }

            #endregion
        }

        public class MovimentoDeEmbalagemVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.MovimentoDeEmbalagemDTO Movimento { get; }

            public int IdEmbalagem => Movimento.IdEmbalagem;

            public string NomeDaEmbalagem => Movimento.NomeDaEmbalagem;

            public string AbreviaturaDaUnidadeDeMedida => Movimento.AbreviaturaDaUnidadeDeMedida;

            public decimal SaldoAnterior => Movimento.SaldoAnterior.GetValueOrDefault();

            public decimal QuantidadeEntrada => Movimento.QuantidadeEntrada.GetValueOrDefault();

            public decimal QuantidadeSaida => Movimento.QuantidadeSaida.GetValueOrDefault();

            /// <summary>
            /// Nulls count as 0: a previous balance of 100, with 40 in and 25 out, gives a current
            /// balance of 115.
            /// </summary>
            public decimal SaldoAtual => Movimento.SaldoAnterior.GetValueOrDefault() + Movimento.QuantidadeEntrada.GetValueOrDefault() - Movimento.QuantidadeSaida.GetValueOrDefault();

            #region construtores

            public MovimentoDeEmbalagemVM() { }

            public MovimentoDeEmbalagemVM(OrdemDeProducaoPackingDTO.MovimentoDeEmbalagemDTO movimento)
            {
                Movimento = movimento;
            }

            #endregion
        }

        /// <summary>
        /// Selectable expedition row. carregaOrdem wires OnSelecionadoChanged to
        /// AdicionarOuRemoverSelecaoDeExpedicoes, and the setter's early return on an unchanged
        /// value keeps that toggle matched to the checkbox.
        /// </summary>
        public class ExpedicaoVM : VmBase
        {
            public event Action<ExpedicaoVM, bool> OnSelecionadoChanged;

            public OrdemDeProducaoPackingDTO.ExpedicaoDTO Expedicao { get; }


            public virtual int Id => Expedicao.Id;

            public virtual string Origem => Expedicao.NomeDaPackingHouseDeOrigem;

            public virtual string Motorista => Expedicao.NomeDoMotorista;

            public virtual string Destino => Expedicao.NomeDoArmazemDeDestino;

            public virtual string Placa => Expedicao.PlacaDoVeiculo;

            public virtual int NumeroDePallets => Expedicao.Pallets.Count;

            private bool isSelecionado;
            public bool IsSelecionado
            {
                get { return isSelecionado; }
                set
                {
                    if (isSelecionado == value)
                    {
                        return;
                    }
                    isSelecionado = value;
                    Notify();

                    OnSelecionadoChanged?.Invoke(this, isSelecionado);
                }
            }

            #region construtores

            public ExpedicaoVM() { }

            public ExpedicaoVM(OrdemDeProducaoPackingDTO.ExpedicaoDTO expedicao)
            {
                Expedicao = expedicao;
            }

            #endregion
        }

        /// <summary>
        /// Row of the issued-invoice grid. carregaOrdem fills it from the order, and
        /// GeraNotaFiscalDeSaida appends one row per saved invoice.
        /// </summary>
        public class NotaVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.NotaFiscalDeSaidaDTO Nota { get; }

            public virtual string NumeroDaNota => Nota.NumeroNotaFiscal;

            public virtual string Motorista => Nota.Motorista;

            public virtual string Situacao => Nota.SituacaoNFe;

            public virtual string Placa => Nota.PlacaDoVeiculo;

            #region construtores

            public NotaVM() { }

            public NotaVM(OrdemDeProducaoPackingDTO.NotaFiscalDeSaidaDTO nota)
            {
                Nota = nota;
            }

            #endregion
        }

        /// <summary>
        /// Wraps the order's three discard figures. Of these, TotalizacaoDeMateriaPrimaVM subtracts
        /// only DescarteDeEmbalamento from the entries.
        /// </summary>
        public class DescarteDeMateriaPrimaVM
        {
            public OrdemDeProducaoPackingDTO.DescarteDeMateriaPrimaPackingDTO Descarte { get; }

            public decimal? DescartePreLimpeza => Descarte.DescartePreLimpeza;

            public decimal? DescarteDeColheita => Descarte.DescarteDeColheita;

            public decimal? DescarteDeEmbalamento => Descarte.DescarteDeEmbalamento;

            #region construtores

            public DescarteDeMateriaPrimaVM() { }

            public DescarteDeMateriaPrimaVM(OrdemDeProducaoPackingDTO.DescarteDeMateriaPrimaPackingDTO descarte)
            {
                Descarte = descarte;
            }

            #endregion
        }

        /// <summary>
        /// These permission flags call Login.PodeAcessar on every read instead of caching the
        /// answer. The matching actions throw Sem permissão when a flag is false.
        /// </summary>
        public bool IsInclusaoDeOrdemPermitida => Login.PodeAcessar(Funcionalidades.IncluirOrdemDeProducaopacking);

        public bool IsAlteracaoDeOrdemPermitida => Login.PodeAcessar(Funcionalidades.AlterarOrdemDeProducaoPacking);

        public bool IsExclusaoDeOrdemPermitida => Login.PodeAcessar(Funcionalidades.ExcluirOrdemDeProducaoPacking);

        public bool IsInclusaodeNotasFiscaisDeSaidaHabilitada => 
            Login.PodeAcessar(Funcionalidades.IncluirNotasFiscaisDeSaidaRelacionadasAoSistemaDeProducaoPacking);

        /// <summary>
        /// Returns Visibility member names as strings for the view to bind. The list is shown only
        /// after a node load has produced at least one order.
        /// </summary>
        public string VisibilidadeListaDeOrdens => ordens != null && ordens.Ordens.Any() ? nameof(Visibility.Visible) : nameof(Visibility.Collapsed);

        /// <summary>
        /// The details panel needs both exactly one selected order and a fetched Ordem.
        /// recuperaOrdem sets Ordem to null on failure, which hides the panel.
        /// </summary>
        public string VisibilidadeDetalhes => OrdemSelecionada != null && Ordem != null ? nameof(Visibility.Visible) : nameof(Visibility.Collapsed);
        /// <summary>
        /// The collections are initialized where they are declared, so these flags depend only on
        /// whether the sheet has items. carregaOrdem raises them after filling each grid.
        /// </summary>
        public bool IsFichaTecnica1Visivel => FichaTecnica1VM != null && FichaTecnica1VM.Any();
        public bool IsFichaTecnica2Visivel => FichaTecnica2VM != null && FichaTecnica2VM.Any();
        public bool IsFichaTecnica3Visivel => FichaTecnica3VM != null && FichaTecnica3VM.Any();

        /// <summary>
        /// Loaded once from the login preference named PreferenciasNotaFiscalDeSaida and kept in
        /// the preferencias field. With no stored preference a default DTO is used, and later reads
        /// return that same object.
        /// </summary>
        public PreferenciasNotaFiscalDeSaidaDTO Preferencias
        {
            get
            {
                if (preferencias != null)
                {
                    return preferencias;
                }
                string pref = Login.GetPreferencia("PreferenciasNotaFiscalDeSaida");
                preferencias = (pref == null) ? new PreferenciasNotaFiscalDeSaidaDTO() : JsonConvert.DeserializeObject<PreferenciasNotaFiscalDeSaidaDTO>(pref);
                return preferencias;
            }
        }

        //Atributos

        private ArvoreDeOrdensDeProducaoPackingDTO arvore;
        private PreferenciasNotaFiscalDeSaidaDTO preferencias;
        /// <summary>
        /// Supplies the wait and default cursors, the confirmation prompts and the error display
        /// used by the actions below.
        /// </summary>
        private readonly IViewServices viewServices = new ViewServices();

        /// <summary>
        /// The screen this model drives. Its Edita and Captura methods return a bool; on false the
        /// actions stop without changing any state.
        /// </summary>
        private readonly IOrdensDeProducaoPackingUserControl view;

        #region Propriedades ViewModel

        //ARVORE

        private System.Collections.ObjectModel.ObservableCollection<Presentation.Infra.Tree.TreeItem> nodes = new System.Collections.ObjectModel.ObservableCollection<Presentation.Infra.Tree.TreeItem>();
        /// <summary>
        /// Root nodes of the packing tree, one per packing house. AtualizaArvore clears and refills
        /// this same collection, and the last fetched tree DTO is kept in arvore.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Presentation.Infra.Tree.TreeItem> Nodes
        {
            get { return nodes; }
            set
            {
                if (Equals(nodes, value))
                {
                    return;
                }

                nodes = value;
                Notify();
            }
        }

        private Presentation.Infra.Tree.TreeItem nodeSelecionado;

        /// <summary>
        /// Changing the node reloads the order list at once. Assigning the node that is already
        /// selected does nothing, so the list is not fetched again.
        /// </summary>
        public Presentation.Infra.Tree.TreeItem NodeSelecionado
        {
            get { return nodeSelecionado; }
            set
            {
                if (Equals(nodeSelecionado, value))
                {
                    return;
                }

                nodeSelecionado = value;
                Notify();

                atualizaListaDeOrdens();
            }
        }

        // ORDENS DE PRODUÇÃO

        private OrdensDeProducaoPackingDTO ordens;

        private List<OrdemDeProducaoVM> ordensSelecionadas;
        /// <summary>
        /// A new list instance always counts as a change, because List uses reference equality.
        /// IncluiOrdem and AlteraOrdem rely on this by passing a fresh one-element list to force
        /// the order to load.
        /// </summary>
        public List<OrdemDeProducaoVM> OrdensSelecionadas
        {
            get { return ordensSelecionadas; }
            set
            {
                if (Equals(ordensSelecionadas, value))
                {
                    return;
                }

                ordensSelecionadas = value;
                Notify(nameof(OrdemSelecionada));
                Notify(nameof(VisibilidadeDetalhes));
                Notify(nameof(OrdensSelecionadas));

                // se apenas 1 ordem foi selecionada...
                if (ordensSelecionadas == null || ordensSelecionadas.Count != 1)
                {
                    // Zero or several selected orders leave no order loaded. The grids keep their
                    // last contents, but VisibilidadeDetalhes collapses because OrdemSelecionada
                    // is null.
                    Ordem = null;
                    Notify(nameof(VisibilidadeDetalhes));
                }
                else
                {
                    // carregaOrdem builds every grid from the Ordem and Embaladeiras that
                    // recuperaOrdem fetches, so it runs only when the fetch succeeded.
                    if (recuperaOrdem())
                        carregaOrdem();
                }
            }
        }

        /// <summary>
        /// Only a selection of exactly one row yields an order; several selected rows give null.
        /// </summary>
        public OrdemDeProducaoVM OrdemSelecionada => OrdensSelecionadas != null && OrdensSelecionadas.Count == 1 ? OrdensSelecionadas.First() : null;

        private Domain.entity.Lavoura lavouraDeOrigem;
        /// <summary>
        /// Cached lookup of the order's farm in CacheLocal.Lavouras. The Ordem setter clears the
        /// cache, and a missing match stays null, so the search repeats on the next read.
        /// CriaPallets takes the variety from here.
        /// </summary>
        public Domain.entity.Lavoura LavouraDeOrigem
        {
            get
            {
                if (lavouraDeOrigem == null)
                {
                    lavouraDeOrigem = CacheLocal.Lavouras.FirstOrDefault(l => l.Id == Ordem.IdLavouraDeOrigem);
                }
                return lavouraDeOrigem;
            }
        }

        // DETALHES ORDEM DE PRODUÇÃO

        private OrdemDeProducaoPackingDTO ordemATrabalhar;
        /// <summary>
        /// The setter is private, so only this class replaces the loaded order. Each change drops
        /// the cached farm so that it is looked up again for the new order.
        /// </summary>
        public OrdemDeProducaoPackingDTO Ordem
        {
            get { return ordemATrabalhar; }
            private set
            {
                if (Equals(ordemATrabalhar, value))
                {
                    return;
                }
                ordemATrabalhar = value;
                lavouraDeOrigem = null;
                Notify(nameof(LavouraDeOrigem));
                Notify();
            }
        }

        private List<EmbaladeiraDTO> embaladeiras;
        /// <summary>
        /// Packer list fetched with each order load. carregaOrdem reads it, so it must be set
        /// before carregaOrdem runs, as recuperaOrdem ensures.
        /// </summary>
        public List<EmbaladeiraDTO> Embaladeiras
        {
            get { return embaladeiras; }
            set
            {
                if (Equals(embaladeiras, value))
                {
                    return;
                }
                embaladeiras = value;
                Notify();
            }
        }

        private CabecalhoDaOrdemVM cabecalhoVM;
        public CabecalhoDaOrdemVM CabecalhoVM
        {
            get { return cabecalhoVM; }
            set
            {
                if (Equals(cabecalhoVM, value))
                {
                    return;
                }
                cabecalhoVM = value;
                Notify();
            }
        }

        private ExtendedObservableCollection<DescarteDeMateriaPrimaVM> descartesVM = new ExtendedObservableCollection<DescarteDeMateriaPrimaVM>();
        /// <summary>
        /// Holds one discard row after carregaOrdem. RemoveEntradaDeMateriaPrima reuses it when it
        /// rebuilds the balance.
        /// </summary>
        public ExtendedObservableCollection<DescarteDeMateriaPrimaVM> DescartesVM
        {
            get { return descartesVM; }
            set
            {
                if (Equals(descartesVM, value))
                {
                    return;
                }
                descartesVM = value;
                Notify();
            }
        }

        #endregion

        /// <summary>
        /// The constructor builds the tree, so the first server call happens when the screen is
        /// created. A failure there is shown by AtualizaArvore and leaves the tree empty.
        /// </summary>
        public OrdensDeProducaoPackingViewModel(IOrdensDeProducaoPackingUserControl view)
        {
            this.view = view;
            AtualizaArvore();
        }

        public void AtualizaArvore()
        {
            try
            {
                viewServices.ShowWaitCursor();
                // The tree is fetched before Nodes is cleared, so a failed request leaves the
                // previous tree in place.
                arvore = RestClient.Get<ArvoreDeOrdensDeProducaoPackingDTO>("PackingAPI/OrdensDeProducao/ListaArvore");
                Nodes.Clear();

                // Three levels are built. The packing house is Nivel 0 with its id in Dados, the
                // year is Nivel 1 with the year number, and the month is Nivel 2 with the month
                // number. atualizaListaDeOrdens and localizaNode cast Dados to int and climb
                // Parent links according to these levels.
                foreach (var packing in arvore.PackingHouses)
                {
                    var nodePacking = new Presentation.Infra.Tree.TreeItem
                    {
                        Nodes = new System.Collections.ObjectModel.ObservableCollection<Presentation.Infra.Tree.TreeItem>(),
                        Nivel = 0,
                        Dados = packing.IdPackingHouse,
                        Texto = packing.NomeDaPackingHouse,
                        FontWeight = "Bold",
                        FontSize = "12"
                    };
                    Nodes.Add(nodePacking);

                    foreach (var ano in packing.Anos)
                    {
                        var nodeAno = new Presentation.Infra.Tree.TreeItem
                        {
                            Nodes = new ExtendedObservableCollection<Presentation.Infra.Tree.TreeItem>(),
                            Nivel = 1,
                            Parent = nodePacking,
                            Dados = ano.Ano,
                            Texto = $"{ano.Ano:0000}",
                            FontWeight = "Bold",
                            FontSize = "12"
                        };
                        nodePacking.Nodes.Add(nodeAno);

                        foreach (var mes in ano.Meses)
                        {
                            // Month nodes get no child collection. Their text pads the month to
                            // two digits, so month 3 shows as 03 followed by a slash and the year,
                            // while the year node pads to four digits.
                            var nodeMes = new Presentation.Infra.Tree.TreeItem
                            {
                                Nivel = 2,
                                Parent = nodeAno,
                                Dados = mes.Mes,
                                Texto = $"{mes.Mes:00}/{ano.Ano}",
                                FontWeight = "Bold",
                                FontSize = "12"
                            };
                            nodeAno.Nodes.Add(nodeMes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Repeats the fetch and the full rebuild for the selected order after a dialog has saved
        /// something. recuperaOrdem shows its own errors and returns false, and carregaOrdem is
        /// skipped in that case.
        /// </summary>
        public void AtualizaDetalhesDaOrdem()
        {
            try
            {
                if (recuperaOrdem())
                    carregaOrdem();
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// The new DTO starts with zero ids, today's date, empty technical sheets and empty lists
        /// for the dialog to fill. Only users allowed by IsInclusaoDeOrdemPermitida get past the
        /// first check.
        /// </summary>
        public void IncluiOrdem()
        {
            try
            {
                if (!IsInclusaoDeOrdemPermitida)
                {
                    throw new Exception("Sem permissão!");
                }
                var ordem = new OrdemDeProducaoPackingDTO
                {
                    Id = 0,
                    IdPackingHouse = 0,
                    IdCliente = 0,
                    IdProduto = 0,
                    FichaTecnica1 = new OrdemDeProducaoPackingDTO.FichaTecnicaDTO(),
                    FichaTecnica2 = new OrdemDeProducaoPackingDTO.FichaTecnicaDTO(),
                    FichaTecnica3 = new OrdemDeProducaoPackingDTO.FichaTecnicaDTO(),
                    DataDeLancamento = DateTime.Today,
                    EntradasDeMateriaPrima = new List<OrdemDeProducaoPackingDTO.EntradaDeMateriaPrimaDTO>(),
                    RegistroDaProducao = new List<OrdemDeProducaoPackingDTO.PalletDaProducaoDTO>(),
                    ProducaoDasEmbaladeiras = new List<OrdemDeProducaoPackingDTO.ProducaoPorEmbaladeiraDTO>(),
                    Expedicoes = new List<OrdemDeProducaoPackingDTO.ExpedicaoDTO>(),
                    PalletsConfirmados = new List<OrdemDeProducaoPackingDTO.PalletDaProducaoDTO>(),
                    NotasFiscaisDeSaida = new List<OrdemDeProducaoPackingDTO.NotaFiscalDeSaidaDTO>()
                };
                // After a confirmed dialog, the method reads IdPackingHouse, DataDeLancamento and
                // Id back from the same DTO object the dialog edited.
                var editaResultado = view.EditaOrdem(ordem);
                if (!editaResultado)
                {
                    return;
                }

                // The tree is rebuilt so that a new packing house, year or month appears. Then the
                // order's month node is selected, which reloads the list, and its year and packing
                // parents are expanded so that the node shows.
                AtualizaArvore();
                NodeSelecionado = localizaNode(ordem.IdPackingHouse.Value, ordem.DataDeLancamento.Year, ordem.DataDeLancamento.Month);
                NodeSelecionado.Parent.IsExpanded = true;
                NodeSelecionado.Parent.Parent.IsExpanded = true;

                // localizaOrdem finds the new row, reloading the list once if needed. The new
                // one-element list then triggers the fetch and load of the order's details.
                OrdensSelecionadas = new List<OrdemDeProducaoVM> { localizaOrdem(ordem.Id) };
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void AlteraOrdem()
        {
            try
            {
                if (!IsAlteracaoDeOrdemPermitida)
                {
                    throw new Exception("Sem permissão!");
                }
                // Requires exactly one selected order.
                validaSelecao(false);
                viewServices.ShowWaitCursor();

                // The list row is captured now, because the node and selection changes below can
                // replace the list. adapta later copies the edited header into this row.
                var ordemVM = OrdensSelecionadas.First();
                viewServices.ShowWaitCursor();
                // The dialog gets a freshly fetched order rather than the one held in Ordem.
                var ordem = RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", OrdemSelecionada.Id);
                viewServices.ShowDefaultCursor();
                if (ordem == null)
                {
                    throw new Exception("Ordem não encontrada!");
                }
                var retornoDaEdicao = view.EditaOrdem(ordem);
                if (!retornoDaEdicao)
                {
                    return;
                }

                // The packing house is checked after the dialog because localizaNode needs it. The
                // order's month node may differ from the one that was selected before the edit.
                if (!ordem.IdPackingHouse.HasValue)
                {
                    throw new Exception("Packing house não selecionada!");
                }
                NodeSelecionado = localizaNode(ordem.IdPackingHouse.Value, ordem.DataDeLancamento.Year, ordem.DataDeLancamento.Month);
                NodeSelecionado.Parent.IsExpanded = true;
                NodeSelecionado.Parent.Parent.IsExpanded = true;

                OrdensSelecionadas = new List<OrdemDeProducaoVM> { localizaOrdem(ordem.Id) };

                carregaOrdem();
                adapta(ordemVM);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void ExcluiOrdens()
        {
            try
            {
                if (!IsExclusaoDeOrdemPermitida)
                {
                    throw new Exception("Sem permissão!");
                }
                // Deletion accepts one or many selected orders, asks for confirmation, and then
                // sends all ids in one request.
                validaSelecao(true);

                var confirma = viewServices.Confirm("Confirma a exclusão?");
                if (!confirma)
                {
                    return;
                }

                var selecionados = OrdensSelecionadas.Select(p => p.Id).ToArray();
                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/ExcluiOrdensDeProducao", selecionados);

                // Removal walks a snapshot of the selection. Each order leaves both the fetched
                // DTO list and the bound rows.
                foreach (var item in OrdensSelecionadas.ToList())
                {
                    ordens.Ordens.Remove(item.Ordem);
                    Ordens.RemoveItem(item);
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void IncluiEntradaDeMateriaPrima()
        {
            try
            {
                // The entry is prefilled from the loaded order: the order id, the origin farm id
                // and name, the unit cost, and the current time. Ordem must be loaded, or reading
                // its Id throws and the error is shown.
                var entrada = new EntradaDeMateriaPrimaPackingDTO
                {
                    IdOrdemDeProducao = Ordem.Id,
                    IdOrigem = Ordem.IdLavouraDeOrigem,
                    NomeLavouraDeOrigem = Ordem.Origem,
                    ValorUnitarioDoProduto = Ordem.CustoUnitarioDoProduto,
                    DataDeLancamento = DateTime.Now
                };

                var resultado = view.EditaEntradaDeMateriaPrima(entrada);
                if (!resultado)
                {
                    return;
                }
                // The whole order is reloaded so that the entries grid and the balance rebuild
                // from the server. The last entry row is then notified.
                AtualizaDetalhesDaOrdem();
                EntradasDeMateriaPrimaVM.Last().NotifyAll();
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Deletes one entry on the server, drops its row, and replaces the balance row. The new
        /// TotalizacaoDeMateriaPrimaVM reads the same live entry collection, so its total already
        /// excludes the removed row.
        /// </summary>
        public void RemoveEntradaDeMateriaPrima(EntradaDeMateriaPrimaVM entradaVM)
        {
            try
            {
                var confirma = viewServices.Confirm("Confirma a exclusão?");
                if (!confirma)
                {
                    return;
                }
                RestClient.Post("PackingAPI/EntradaDeMateriaPrima/ExcluiEntrada", entradaVM.Id);
                EntradasDeMateriaPrimaVM.Remove(entradaVM);

                TotalizacoesDeMateriaPrimaVM.ClearAll();
                // Wraps Ordem.Descartes when the discard grid is empty.
                var descartes = DescartesVM.FirstOrDefault() ?? new DescarteDeMateriaPrimaVM(Ordem.Descartes);
                TotalizacoesDeMateriaPrimaVM.AddItem(new TotalizacaoDeMateriaPrimaVM(EntradasDeMateriaPrimaVM, descartes));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
        }

        /// <summary>
        /// Toggles membership instead of following the flag's value. It therefore relies on being
        /// called once per real change of IsSelecionado, which the setter's early return ensures.
        /// </summary>
        public void AdicionarOuRemoverSelecaoDeEmbaladeiras(EmbaladeiraVM embaladeira)
        {
            if (EmbaladeirasSelecionadas.Contains(embaladeira))
            {
                EmbaladeirasSelecionadas.Remove(embaladeira);
            }
            else
            {
                EmbaladeirasSelecionadas.Add(embaladeira);
            }
        }

        public void ImprimeEtiquetasDasEmbaladeiras()
        {
            try
            {
                // The prompt starts at 0. A null or 0 answer cancels, an odd count is rejected,
                // and at least one packer must be selected.
                var numeroDeEtiquetas = view.EditaNumero(0, "Número de etiquetas por embaladeira (use um numero PAR)");
                if (numeroDeEtiquetas == null || numeroDeEtiquetas == 0)
                {
                    return;
                }
                var resto = numeroDeEtiquetas % 2;
                if (resto != 0)
                {
                    throw new Exception("Informe um número PAR de etiquetas por embaladeira.");
                }
                if (!EmbaladeirasSelecionadas.Any())
                {
                    throw new Exception("Selecione ao menos uma embaladeira");
                }
                // The per-packer count becomes the total number of box ids to request. For
                // example, 4 labels for each of 3 selected packers asks the server for 12 ids,
                // which the PDF builder then receives with the packer DTOs.
                numeroDeEtiquetas *= EmbaladeirasSelecionadas.Count;
                var idsDasEtiquetas = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", numeroDeEtiquetas);
                var embaladeiras = EmbaladeirasSelecionadas.Select(e => e.Embaladeira).ToList();
                viewServices.ShowWaitCursor();
                PdfViewer.View(Facilities.classes.FileWriter.Write(EtiquetaDeEmbaladeiraPdfBuilder.GeraPdfLote(idsDasEtiquetas, embaladeiras)));
                
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Builds an outgoing invoice for the checked confirmed pallets, lets the user edit it,
        /// records it on the order and on each pallet, and posts the whole order. The checks run in
        /// this order: some pallet checked, none already invoiced, permission, packing house, its
        /// storage place, an active company, the dispatch operation parameter, and its nature of
        /// operation.
        /// </summary>
        public void GeraNotaFiscalDeSaida()
        {
            try
            {
                if (!PalletsConfirmadosVM.Any(p => p.IsSelecionado))
                {
                    throw new Exception("Selecione ao menos um pallet confirmado para incluir a nota fiscal de saída!");
                }
                if (PalletsConfirmadosVM.Any(p => p.IsSelecionado && p.Pallet.NotaFiscalDeRemessa != null))
                {
                    throw new Exception("Pallet selecionado já associado a uma nota fiscal de remessa!");
                }
                if (!IsInclusaodeNotasFiscaisDeSaidaHabilitada)
                {
                    throw new Exception("Sem permissão!");
                }
                

                // The packing house is found in the local cache by the order's packing id. Its
                // storage place becomes the origin of every item on the note.
                var packingHouse = CacheLocal.PackingHouses.FirstOrDefault(p => p.Id == Ordem.IdPackingHouse);
                if (packingHouse == null)
                {
                    throw new Exception("Cadastro da packing house não encontrado!");
                }
                var localDeOrigem = Cache.LocalDeArmazenagemCache.Consulta(packingHouse.IdLocalDeArmazenagem);
                if (localDeOrigem == null)
                {
                    throw new Exception("Cadastro do local de armazenagem da packing house não encontrado!");
                }

                viewServices.ShowWaitCursor();
                var empresas = Cache.EmpresaCache.EmpresasAtivas.OrderBy(e => e.RazaoSocial).ToList();
                if (!empresas.Any())
                {
                    throw new Exception("Nenhuma empresa ativa encontrada!");
                }
                // With no saved preference the first active company by name is used.
                var empresa = Preferencias.IdEmpresa == 0 ? empresas.First() : empresas.FirstOrDefault(c => c.Id == Preferencias.IdEmpresa);
                if (empresa == null)
                {
                    throw new Exception("Cadastro da empresa não encontrado!");
                }
                // The Preferencias getter was read just above, so the preferencias field is filled
                // and is read directly. A stored id of 0, or one that is inactive or unknown,
                // gives null and leaves the series and registration fields empty.
                var inscricaoEstadual = preferencias.IdInscricaoEstadual == 0 ? null : CacheLocal.InscricoesEstaduais.FirstOrDefault(i => i.Id == preferencias.IdInscricaoEstadual && i.Ativa);

                // The farming year comes from the login preference ID_ANO_AGRICOLA; without that
                // preference the note carries no year.
                var idUltimoAnoAgricola = Login.GetPreferenciaAsInt("ID_ANO_AGRICOLA");
                var anoAgricola = (idUltimoAnoAgricola == null) ? null : Cache.AnoAgricolaCache.Consulta(idUltimoAnoAgricola.Value);

                var idOperacaoRemessaParaDeposito = Cache.ParametroDeSistemaCache.ValorDeParametroAsInt("ID_OPERACAO_REMESSA_PARA_DEPOSITO");
                // A system parameter value of 0 is treated as not configured and stops the
                // invoice.
                if (idOperacaoRemessaParaDeposito == 0)
                {
                    throw new Exception("Parâmetro de sistema 'IdOperacaoRemessaParaDeposito' não cadastrado!");
                }
                var operacao = CacheLocal.NaturezasDeOperacoes.FirstOrDefault(n => n.Id == idOperacaoRemessaParaDeposito);
                if (operacao == null)
                {
                    throw new Exception("Natureza de operação para remessa para depósito não encontrada!");
                }

                var nota = new NotaFiscalDeSaidaDTO
                {
                    Tipo = TipoDeNotaFiscalDeSaidaVO.NotaFiscal,
                    TipoDeNotaFiscal = TipoDeNotaFiscalVO.Saida.Id,
                    DataDeEmissao = DateTime.Today,
                    DataDeSaida = DateTime.Today,
                    IdEmpresa = empresa.Id,
                    NomeDaEmpresa = empresa.Nome,
                    SerieNotaFiscal = inscricaoEstadual?.SerieNF,
                    IdInscricaoEstadual = inscricaoEstadual?.Id,
                    NumeroDaInscricaoEstadual = inscricaoEstadual?.Numero,
                    DescricaoDaInscricaoEstadual = inscricaoEstadual?.Descricao,
                    IdAnoAgricola = anoAgricola?.Id,
                    NomeDoAnoAgricola = anoAgricola?.AnoFormatado,
                    Finalidade = FinalidadeDeNFeVO.Normal.Codigo,
                    IsConsumidorFinal = 0,
                    IdNaturezaDeOperacao = operacao.Id,
                    NaturezaDeOperacao = operacao,
                    Itens = new List<NotaFiscalDeSaidaDTO.ItemDTO>(),
                    Retencoes = new List<NotaFiscalDeSaidaDTO.RetencaoDTO>(),
                };

                // Checked pallets are grouped by technical sheet, and each group becomes one
                // invoice item whose quantity is the sum of its volumes. Pallets of 500 and 400 on
                // one sheet and 300 on another give two items, of 900 and 300.
                var palletsConfirmadosSelecionados = PalletsConfirmadosVM.Where(p => p.IsSelecionado).ToList();
                var agrupados = palletsConfirmadosSelecionados.ToLookup(p => p.Pallet.IdFichaTecnica); 
                viewServices.ShowWaitCursor();
                // The order's sheets are fetched to find each group's product. That product's
                // stock item supplies the unit, group, crop and account data.
                var fichasTecnicas = RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas/FichasDaOrdem/", Ordem.Id);
                if (!fichasTecnicas.Any())
                {
                    throw new Exception("Fichas técnicas da ordem não encontradas!");
                }

                viewServices.ShowDefaultCursor();
                //se o mesmo produto..
                foreach (var grupo in agrupados)
                {
                    var primeiroPalletDoGrupo = grupo.FirstOrDefault();
                    if (primeiroPalletDoGrupo == null)
                    {
                        continue;
                    }
                    var fichaTecnica = fichasTecnicas.FirstOrDefault(f => f.Id == primeiroPalletDoGrupo.Pallet.IdFichaTecnica);
                    if (fichaTecnica == null)
                    {
                        throw new Exception("Ficha técnica do pallet não encontrada!");
                    }

                    var itemDeEstoque = Cache.ItemDeEstoqueCache.Consulta(fichaTecnica.Produto.Id);
                    if (itemDeEstoque == null)
                    {
                        throw new Exception($"Cadastro do item de estoque {fichaTecnica.Produto.Id} não encontrado!");
                    }
                    var item = new NotaFiscalDeSaidaDTO.ItemDTO
                    {
                        AbreviaturaDaUnidadeDeMedida = itemDeEstoque.Unidade.Abreviatura,
                        Especificacoes = primeiroPalletDoGrupo.DescricaoDaFichaTecnica,
                        IdUnidadeDeMedida = itemDeEstoque.IdUnidade,
                        Quantidade = grupo.Sum(p => p.Volume),
                        IdLocalDeArmazenagem  = localDeOrigem.Id, 
                        NomeDoLocalDeArmazenagem  = localDeOrigem.Nome, 
                        ItemDeEstoque = new NotaFiscalDeSaidaDTO.ItemDeEstoqueDTO
                        {
                            Id = itemDeEstoque.Id,
                            IdContaDeEstoque = itemDeEstoque.Grupo.IdContaContabil,
                            IdCultura = itemDeEstoque.IdCultura,
                            IdGrupo = itemDeEstoque.IdGrupo,
                            IdUnidadeDeMedida = itemDeEstoque.IdUnidade,
                            Nome = itemDeEstoque.Nome
                        }
                    };

                    // Each item is calculated as it is built, before it is added to the note.
                    ItemDeNotaFiscalDeSaidaBR.Calcula(item);
                    nota.Itens.Add(item);
                }

                // The tax and total steps run once, after every item is on the note.
                NotaFiscalDeSaidaBR.CarregaParametrizacaoTributaria(nota);
                NotaFiscalDeSaidaBR.CalculaIbsCbs(nota);
                NotaFiscalDeSaidaBR.GeraRetencoes(nota);
                NotaFiscalDeSaidaBR.CalculaRetencoes(nota);
                NotaFiscalDeSaidaBR.GeraTextoRetencoes(nota);
                NotaFiscalDeSaidaBR.CalculaValorTotalParaRecebimento(nota);
                NotaFiscalDeSaidaBR.RecalculaDuplicatas(nota);
                // Accounting rules apply only when the nature of operation is marked as
                // accountable.
                if (nota.NaturezaDeOperacao.IsContabilizavel)
                {
                    NotaFiscalDeSaidaBR.AplicaRegraDeContabilizacao(nota);
                }

                // One volume line covers all checked pallets and uses the summed volume as both
                // gross and net weight. The example above gives 3 pallets weighing 1200.
                var volume = new NotaFiscalDeSaidaDTO.VolumeDTO
                {
                    Especie = "Pallet",
                    PesoBruto = palletsConfirmadosSelecionados.Sum(p => p.Volume),
                    PesoLiquido = palletsConfirmadosSelecionados.Sum(p => p.Volume),
                    Quantidade = palletsConfirmadosSelecionados.Count
                };
                nota.Volumes.Add(volume);
                // Nothing is stored on the order unless the dialog returns true.
                var resultado = view.EditaNotaFiscalDeSaida(nota);
                if (!resultado)
                {
                   return; 
                }

                // After the dialog, the note's id, number, series, status and plate are copied
                // into the order's own invoice list. Each checked pallet gets a dispatch-note
                // reference, and the whole Ordem is posted in one call.
                var notaDeProducao = new OrdemDeProducaoPackingDTO.NotaFiscalDeSaidaDTO
                {
                   IdNotaFiscalDeSaida = nota.Id,
                   NumeroNotaFiscal = nota.NumeroNotaFiscal,
                   SerieNotaFiscal = nota.SerieNotaFiscal,
                   SituacaoNFe = nota.SituacaoNFe,
                   PlacaDoVeiculo = nota.PlacaDoVeiculo
                };
                Ordem.NotasFiscaisDeSaida.Add(notaDeProducao);

                foreach (var pallet in palletsConfirmadosSelecionados)
                {
                    pallet.Pallet.NotaFiscalDeRemessa = new OrdemDeProducaoPackingDTO.NotaFiscalDeRemessaDTO
                    {
                        DataDeEmissao = nota.DataDeEmissao,
                        Id = nota.Id,
                        Numero = nota.NumeroNotaFiscal
                    };
                    pallet.NotifyAll();
                }

                RestClient.Post<OrdemDeProducaoPackingDTO>("PackingAPI/NotasFiscaisDeSaida/SalvaNota", Ordem);

                // The new row is appended directly instead of reloading the order.
                EmissaoDeNotasVM.AddItem(new NotaVM(notaDeProducao));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Prefills an expedition with the current time and the order id, and reloads the order
        /// after a confirmed dialog.
        /// </summary>
        public void IncluiExpedicao()
        {
            try
            {
                var expedicao = new ExpedicaoPackingDTO
                {
                    DataDeEmissao = DateTime.Now,
                    IdOrdemDeProducao = Ordem.Id
                };

                var resultado = view.EditaExpedicao(expedicao);
                if (!resultado)
                {
                    return;
                }
                AtualizaDetalhesDaOrdem();
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Toggle used by the ExpedicaoVM selection events, in the same way as the packer toggle
        /// above.
        /// </summary>
        public void AdicionarOuRemoverSelecaoDeExpedicoes(ExpedicaoVM expedicao)
        {
            if (ExpedicoesSelecionadas.Contains(expedicao))
            {
                ExpedicoesSelecionadas.Remove(expedicao);
            }
            else
            {
                ExpedicoesSelecionadas.Add(expedicao);
            }
        }

        public void ExportaNotaDeRemessaParaPdf()
        {
            try
            {
                // Exactly one expedition must be selected. Its dispatch note is fetched by
                // expedition id, and the built PDF goes through FileWriter.Write to
                // PdfViewer.View.
                if (ExpedicoesSelecionadas.Count != 1)
                {
                    throw new Exception("Selecione uma expedição e apenas uma!");
                }

                var idExpedicao = ExpedicoesSelecionadas.FirstOrDefault().Id;

                viewServices.ShowWaitCursor();
                var notaDeRemessa = RestClient.Get<NotaDeRemessaDeUvaDTO>("PackingAPI/Expedicoes/NotaDeRemessa", idExpedicao);
                if (notaDeRemessa == null)
                {
                    throw new Exception("Nota de remessa não encontrada!");
                }

                PdfViewer.View(Facilities.classes.FileWriter.Write(NotaDeRemessaDeUvaPdfBuilder.GeraPdf(notaDeRemessa)));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void EditaDescartes()
        {
            try
            {
               
                // With no discard record on the server, a zero-filled one with Id 0 is offered to
                // the dialog. A saved dialog reloads the order so that the balance picks up the
                // new packing discard. An ArgumentOutOfRangeException ends the method without a
                // message, while any other exception is shown.
                var descarte = RestClient.Get<DescarteDeMateriaPrimaPackingDTO>("PackingAPI/Descartes", Ordem.Id);
                if (descarte == null)
                {
                    descarte = new DescarteDeMateriaPrimaPackingDTO
                    {
                        Id = 0,
                        IdOrdemDeProducao = Ordem.Id,
                        DescartePreLimpeza =  0.0m,
                        DescarteDeColheita = 0.0m,
                        DescarteDeEmbalamento = 0.0m
                    };
                }

                var resultado = view.EditaDescartes(descarte);
                if (resultado)
                {
                    AtualizaDetalhesDaOrdem();
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void EditaConfirmacaoDeEntrega()
        {
            try
            {
                // Prefills a delivery confirmation with the order id and the current time; a
                // confirmed dialog reloads the order.
                var confirmacao = new ConfirmacaoDeEntregaPackingDTO
                {
                    IdOrdemDeProducao = Ordem.Id,
                    DataEHora = DateTime.Now
                };

                var resultado = view.EditaConfirmacaoDeEntrega(confirmacao);
                if (!resultado)
                {
                    return;
                }
                AtualizaDetalhesDaOrdem();
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void ConsultaConfirmacoesDeEntrega()
        {
            try
            {
                // Listing the confirmations is left to the view, which receives only the order id.
                view.ConsultaConfirmacoesDeEntrega(Ordem.Id);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Creates empty pallets for the loaded order in one server call, then adds them to the
        /// order DTO and to the matching group of rows. Each pallet takes its sheet id, description
        /// and weight from the dialog, the packing house from the order, and the variety name and
        /// colour from the origin farm's variety.
        /// </summary>
        public void CriaPallets()
        {
            try
            {
                if (Ordem == null)
                {
                    throw new Exception("Para esta operação selecione uma ordem!");
                }
                if (Ordem.IdPackingHouse == null)
                {
                    throw new Exception("Ordem sem identificação do packing house");
                }

                var parametros = new ParametrosDeCriacaoDePalletsDTO
                {
                    NumeroDePallets = 0,
                    IdOrdemDeProducao = this.Ordem.Id
                };

                if (!view.EditaParametrosDeCriacaoDeNovosPallets(parametros))
                    return;

                // Without a farm the variety id looked up is 0, and a missing variety stops the
                // method before anything is sent.
                var variedade = CacheLocal.Variedades.FirstOrDefault(v => v.Id == (LavouraDeOrigem?.IdVariedade).GetValueOrDefault());
                if (variedade == null)
                {
                    throw new Exception("Cadastro da variedade não encontrado!");
                }

                var novosPallets = new List<PalletDaProducaoPackingDTO>();
                // Asking for 3 pallets builds 3 DTOs, each with an empty box list.
                for (var k = 0; k < parametros.NumeroDePallets.Value; k++)
                {
                    var pallet = new PalletDaProducaoPackingDTO
                    {
                        IdOrdemDeProducao = this.Ordem.Id,
                        IdFichaTecnica = parametros.IdFichaTecnica.Value,
                        IdPackingHouse = this.Ordem.IdPackingHouse.Value,
                        DescricaoDaFichaTecnica = parametros.DescricaoDaFichaTecnica,
                        PesoDaFichaTecnica = parametros.PesoDaFichaTecnica,
                        Variedade = variedade.Nome,
                        Cor = variedade.Cor,
                        CaixasDetalhadas = new List<PalletDaProducaoPackingDTO.CaixaPackingDTO>()
                    };
                    novosPallets.Add(pallet);
                }
                viewServices.ShowWaitCursor();
                // The returned identifiers are matched to the sent pallets by position, so ids[i]
                // belongs to novosPallets[i]. Its Id becomes the pallet id, and its Dados,
                // converted with ToInt, becomes the pallet number.
                var ids = RestClient.Post<List<IdentificadorDTO>>("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", novosPallets);
                for (int i = 0; i < novosPallets.Count; i++)
                {
                    var pallet = novosPallets[i];
                    var id = ids[i];
                    var palletDaProducao = new OrdemDeProducaoPackingDTO.PalletDaProducaoDTO
                    {
                        Id = id.Id,
                        NumeroDoPallet = id.Dados.ToInt(),
                        IdOrdemDeProducao = this.Ordem.Id,
                        IdFichaTecnica = parametros.IdFichaTecnica.Value,
                        IdPackingHouse = this.Ordem.IdPackingHouse.Value,
                        DescricaoDaFichaTecnica = parametros.DescricaoDaFichaTecnica
                    };
                    Ordem.RegistroDaProducao.Add(palletDaProducao);
                    // Groups are keyed by sheet description, the same key carregaOrdem groups by.
                    // A new description gets a new group that starts with only its total row.
                    var grupo = GruposDePalletsProduzidosVM.FirstOrDefault(g => g.Titulo == pallet.DescricaoDaFichaTecnica);
                    if (grupo == null)
                    {
                        grupo = new GrupoDePalletsProduzidosVM(pallet.DescricaoDaFichaTecnica, new List<OrdemDeProducaoPackingDTO.PalletDaProducaoDTO>());
                        GruposDePalletsProduzidosVM.AddItem(grupo);
                    }
                    var palletVM = new PalletProduzidoVM(grupo, palletDaProducao);
                    // Rows go in through InsertNewItem at LastIndex. The other pallet actions
                    // treat Pallets.Last() as the group's total row.
                    grupo.Pallets.InsertNewItem(grupo.Pallets.LastIndex, palletVM); 
                    grupo.Pallets.Last().NotifyAll();
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Clears the boxes of every checked pallet on the server, then sets Caixas and Volume to 0
        /// locally instead of reloading. Each pallet row and its group's total row are then
        /// notified.
        /// </summary>
        public void RemoveCaixasDosPallets()
        {
            try
            {
                var selecionados = obtemPalletsSelecionados();
                if (selecionados.Count == 0)
                {
                    throw new Exception("Selecione pelo menos um pallet para realizar a operação!");
                }

                var confirma = viewServices.Confirm("Confirma a remoção das caixas dos pallets selecionados?");
                if (!confirma)
                {
                    return;
                }

                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/RegistroDaProducao/RemoveCaixas/", selecionados.Select(p => p.Pallet.Id));
                viewServices.ShowDefaultCursor();

                foreach (var selecionado in selecionados)
                {
                    selecionado.Pallet.Caixas = 0;
                    selecionado.Pallet.Volume = 0;
                    selecionado.NotifyAll();
                    selecionado.Grupo.Pallets.Last().NotifyAll();
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void CapturaCodigosDasCaixas()
        {
            try
            {
                // Box capture works on exactly one checked pallet. That pallet is read again from
                // the server before the dialog opens.
                var selecionados = obtemPalletsSelecionados();
                if (selecionados.Count == 0)
                {
                    throw new Exception("Para esta operação selecione um pallet!");
                }
                if (selecionados.Count > 1)
                {
                    throw new Exception("Para esta operação selecione apenas um pallet!");
                }

                var palletVM = selecionados.First();

                viewServices.ShowWaitCursor();
                var pallet = RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", palletVM.Pallet.Id);
                viewServices.ShowDefaultCursor();
                if (pallet == null)
                {
                    throw new Exception("Pallet não encontrado!");
                }

                var resultado = view.CapturaCodigosDasCaixas(pallet);
                if (!resultado)
                {
                    return;
                }

                // The confirmed result updates the row's DTO in place, and the group's total row
                // is notified so that it sums again.
                palletVM.Atualiza(pallet);
                palletVM.Grupo.Pallets.Last().NotifyAll();
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Label printing needs at least one checked pallet, a loaded order with a packing house,
        /// that house's company and the order's client, all found in the caches.
        /// </summary>
        public void ImprimeEtiquetasDosPallets()
        {
            try
            {
                var selecionados = obtemPalletsSelecionados();
                if (selecionados.Count == 0)
                {
                    throw new Exception("Selecione pelo menos um pallet para realizar a operação!");
                }

                if (Ordem == null)
                {
                    throw new Exception("Para esta operação selecione uma ordem!");
                }
                if (Ordem.IdPackingHouse == null)
                {
                    throw new Exception("Ordem sem identificação do packing house");
                }

                var packinghouse = CacheLocal.PackingHouses.FirstOrDefault(p => p.Id == Ordem.IdPackingHouse);
                if (packinghouse == null)
                {
                    throw new Exception("Cadastro da packing house não encontrado!");
                }

                var empresa = Cache.EmpresaCache.Consulta(packinghouse.IdEmpresa);
                if (empresa == null)
                {
                    throw new Exception($"Cadastro da empresa {packinghouse.IdEmpresa} não encontrado!");
                }

                var cliente = Cache.ClienteFornecedorCache.Consulta(Ordem.IdCliente);
                if (cliente == null)
                {
                    throw new Exception($"Cadastro do cliente {Ordem.IdCliente} não encontrado!");
                }

                viewServices.ShowWaitCursor();
                // All pallets of the order are fetched and filtered down to the checked ids. If
                // the number found differs from the number checked, nothing is printed; for
                // example, 4 checked and 3 found stops the print.
                var pallets = RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", Ordem.Id);
                var idsPalletsSelecionados = selecionados.Select(p => p.Pallet.Id);
                var selecaoDePallets = pallets.Where(p => idsPalletsSelecionados.Contains(p.Id));

                if (selecaoDePallets.Count() != selecionados.Count)
                {
                    throw new Exception("Não foi possível recuperar todos os pallets solicitados!");
                }
                // The builder receives the client, the chosen pallets, the packing house, its
                // company, the order's importer name and an empty string.
                PdfViewer.View(Facilities.classes.FileWriter.Write(EtiquetaDePalletPdfBuilder.GeraPdfLote(
                    cliente, 
                    selecaoDePallets, 
                    packinghouse, 
                    empresa, 
                    Ordem.NomeImportador,
                    "")));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Deletes the checked pallets on the server in one request. Each one is then removed from
        /// Ordem.RegistroDaProducao and from its group's rows, and the group's total row is
        /// notified. A group emptied this way stays in place with only its total row.
        /// </summary>
        public void ExcluiPallets()
        {
            try
            {
                var selecionados = obtemPalletsSelecionados();
                if (selecionados.Count == 0)
                {
                    throw new Exception("Selecione pelo menos um pallet para realizar a operação!");
                }

                var confirma = viewServices.Confirm("Confirma a exclusão dos pallets selecionados?");
                if (!confirma)
                {
                    return;
                }

                if (selecionados.Count > 0)
                {
                    viewServices.ShowWaitCursor();
                    RestClient.Post("PackingAPI/RegistroDaProducao/DeletaPalletsDaProducao", selecionados.Select(p => p.Pallet));
                    viewServices.ShowDefaultCursor();
                }

                foreach (var selecionado in selecionados)
                {
                    Ordem.RegistroDaProducao.Remove(selecionado.Pallet);
                    selecionado.Grupo.Pallets.RemoveItem(selecionado);
                    selecionado.Grupo.Pallets.Last().NotifyAll();
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Chooses the list request from the node level. A packing house sends its id; a year sends
        /// its parent's id plus the year; a month climbs two parents and sends the id, the year and
        /// the month. No node gives an empty list without a request.
        /// </summary>
        private void atualizaListaDeOrdens()
        {
            try
            {
                if (NodeSelecionado == null)
                {
                    ordens = new OrdensDeProducaoPackingDTO { Ordens = new List<OrdensDeProducaoPackingDTO.OrdemDTO>() };
                }
                else
                {
                    switch (nodeSelecionado.Nivel)
                    {
                        case 0:
                            { // node pai selecionado...
                                var idPacking = (int)NodeSelecionado.Dados;
                                viewServices.ShowWaitCursor();
                                ordens = RestClient.Get<OrdensDeProducaoPackingDTO>("PackingAPI/OrdensDeProducao/Lista", idPacking);
                                break;
                            }
                        case 1:
                            { // node ano selecionado...
                                var idPacking = (int)NodeSelecionado.Parent.Dados;
                                var ano = (int)NodeSelecionado.Dados;
                                viewServices.ShowWaitCursor();
                                ordens = RestClient.Get<OrdensDeProducaoPackingDTO>("PackingAPI/OrdensDeProducao/Lista", idPacking, ano);
                                break;
                            }
                        case 2:
                            { // node mês selecionado...
                                var idPacking = (int)NodeSelecionado.Parent.Parent.Dados;
                                var ano = (int)NodeSelecionado.Parent.Dados;
                                var mes = (int)NodeSelecionado.Dados;
                                viewServices.ShowWaitCursor();
                                ordens = RestClient.Get<OrdensDeProducaoPackingDTO>("PackingAPI/OrdensDeProducao/Lista", idPacking, ano, mes);
                                break;
                            }
                    }
                }

                // The rows are rebuilt only after a successful request. A failed request throws
                // before this point, so the previous rows stay.
                Ordens.ClearAll();
                foreach (var ordem in ordens.Ordens)
                {
                    var ordemVM = new OrdemDeProducaoVM(ordem);
                    Ordens.AddItem(ordemVM);
                }
                Notify(nameof(VisibilidadeListaDeOrdens));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Fetches the selected order first and then the packer list. Both must succeed before
        /// carregaOrdem may read them.
        /// </summary>
        private bool recuperaOrdem()
        {
            try
            {
                viewServices.ShowWaitCursor();
                // Errors are shown here and not rethrown; false tells the caller nothing was fetched.
                Ordem = RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", OrdemSelecionada.Id);
                if (Ordem == null)
                {
                    throw new Exception("Ordem não encontrada!");
                }
                Embaladeiras = RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras");
                return true;
            }
            catch (Exception ex)
            {
                // The details panel then shows no order, so nothing acts on the previous one.
                Ordem = null;
                Notify(nameof(VisibilidadeDetalhes));
                viewServices.ShowError(ex);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Rebuilds every detail collection from Ordem and Embaladeiras and dereferences both,
        /// along with Ordem's lists and its three technical sheets. Each collection and both
        /// selection lists are cleared first, so no row or selection from the previous order
        /// survives.
        /// </summary>
        private void carregaOrdem()
        {
            Notify(nameof(VisibilidadeDetalhes));

            EntradasDeMateriaPrimaVM.ClearAll();
            FichaTecnica1VM.ClearAll();
            FichaTecnica2VM.ClearAll();
            FichaTecnica3VM.ClearAll();
            EmbaladeirasColuna1VM.ClearAll();
            EmbaladeirasColuna2VM.ClearAll();
            EmbaladeirasSelecionadas.Clear();
            GruposDePalletsProduzidosVM.ClearAll();
            ProducaoDasEmbaladeirasVM.ClearAll();
            MovimentosDeEmbalagensVM.ClearAll();
            ExpedicoesVM.ClearAll();
            ExpedicoesSelecionadas.Clear();
            DescartesVM.ClearAll();
            EmissaoDeNotasVM.ClearAll();
            TotalizacoesDeMateriaPrimaVM.ClearAll();
            PalletsConfirmadosVM.ClearAll();

            // The header and the grids wrap the DTO objects directly, so later in-place edits to
            // Ordem show after a notification.
            CabecalhoVM = new CabecalhoDaOrdemVM(Ordem);

            foreach (var entrada in Ordem.EntradasDeMateriaPrima)
            {
                var entradaVM = new EntradaDeMateriaPrimaVM(entrada);
                EntradasDeMateriaPrimaVM.AddItem(entradaVM);
            }

            // DescartesVM has just received one item, so the lookup below finds that item.
            DescartesVM.AddItem(new DescarteDeMateriaPrimaVM(Ordem.Descartes));

            var descartes = DescartesVM.FirstOrDefault() ?? new DescarteDeMateriaPrimaVM(Ordem.Descartes);
            TotalizacoesDeMateriaPrimaVM.AddItem(new TotalizacaoDeMateriaPrimaVM(EntradasDeMateriaPrimaVM, descartes));

            foreach (var item in Ordem.FichaTecnica1.Itens)
            {
                var itemVM = new ItemDeFichaTecnicaVM(item);
                FichaTecnica1VM.AddItem(itemVM);
            }
            Notify(nameof(IsFichaTecnica1Visivel));

            foreach (var item in Ordem.FichaTecnica2.Itens)
            {
                var itemVM = new ItemDeFichaTecnicaVM(item);
                FichaTecnica2VM.AddItem(itemVM);
            }
            Notify(nameof(IsFichaTecnica2Visivel));

            foreach (var item in Ordem.FichaTecnica3.Itens)
            {
                var itemVM = new ItemDeFichaTecnicaVM(item);
                FichaTecnica3VM.AddItem(itemVM);
            }
            Notify(nameof(IsFichaTecnica3Visivel));

            // The first column takes the rounded-up half: 5 packers give 3 in the first column and
            // 2 in the second, and 4 give 2 and 2.
            var numeroDeColunasDeEmbaladeiras = (int)Math.Ceiling(Embaladeiras.Count / 2.0);
            for (int i = 0; i < Embaladeiras.Count; i++)
            {
                var embaladeira = Embaladeiras[i];
                var embaladeiraVM = new EmbaladeiraVM(embaladeira);
                // Every new row is wired to the toggle. EmbaladeirasSelecionadas was cleared
                // above, so it starts in step with the unchecked rows.
                embaladeiraVM.OnSelecionadoChanged += (emb, selecionada) => AdicionarOuRemoverSelecaoDeEmbaladeiras(emb);

                if (i < numeroDeColunasDeEmbaladeiras)
                {
                    EmbaladeirasColuna1VM.AddItem(embaladeiraVM);
                }
                else
                {
                    EmbaladeirasColuna2VM.AddItem(embaladeiraVM);
                }
            }

            //colocar todos pallets de todas as fichas técnicas
            var grupos = Ordem.RegistroDaProducao.GroupBy(p => p.DescricaoDaFichaTecnica);
            // GroupBy keeps the order in which descriptions first appear in RegistroDaProducao.
            // The groups therefore show in that order, each with its pallets in list order.
            foreach (var grupo in grupos)
            {
                var grupoDePalletsProduzidosVM = new GrupoDePalletsProduzidosVM(grupo.Key, grupo.ToList()); 
                GruposDePalletsProduzidosVM.AddItem(grupoDePalletsProduzidosVM);
            }

            foreach (var producao in Ordem.ProducaoDasEmbaladeiras)
            {
                var producaoVM = new ProducaoPorEmbaladeiraVM(producao);
                ProducaoDasEmbaladeirasVM.AddItem(producaoVM);
            }

            foreach (var movimento in Ordem.MovimentosDeEmbalagens)
            {
                var movimentoVM = new MovimentoDeEmbalagemVM(movimento);
                MovimentosDeEmbalagensVM.AddItem(movimentoVM);
            }

            foreach (var expedicao in Ordem.Expedicoes)
            {
                var expedicaoVM = new ExpedicaoVM(expedicao);
                // Expedition rows get the same selection wiring as the packers.
                expedicaoVM.OnSelecionadoChanged += (exp, selecionada) => AdicionarOuRemoverSelecaoDeExpedicoes(exp);
                ExpedicoesVM.AddItem(expedicaoVM);
            }

            foreach (var pallet in Ordem.PalletsConfirmados)
            {
                PalletsConfirmadosVM.AddItem(new PalletConfirmadoVM(pallet));
            }

            foreach (var nota in Ordem.NotasFiscaisDeSaida)
            {
                EmissaoDeNotasVM.AddItem(new NotaVM(nota));
            }
        }

        /// <summary>
        /// Walks the packing, year and month levels of the current tree. When a level is missing,
        /// the tree is rebuilt once and the walk restarts from the root, because the rebuild
        /// replaces every node object. It returns null if the month is still missing. A packing or
        /// year still missing makes the next lookup throw, and the caller shows that error.
        /// </summary>
        private Presentation.Infra.Tree.TreeItem localizaNode(int idPacking, int ano, int mes)
        {
            var nodePacking = Nodes.FirstOrDefault(n => (int)n.Dados == idPacking);
            if (nodePacking == null)
            {
                AtualizaArvore();
                nodePacking = Nodes.FirstOrDefault(n => (int)n.Dados == idPacking);
            }

            var nodeAno = nodePacking.Nodes.FirstOrDefault(n => (int)n.Dados == ano);
            if (nodeAno == null)
            {
                AtualizaArvore();
                nodePacking = Nodes.FirstOrDefault(n => (int)n.Dados == idPacking);
                nodeAno = nodePacking.Nodes.FirstOrDefault(n => (int)n.Dados == ano);
            }

            var nodeMes = nodeAno.Nodes.FirstOrDefault(n => (int)n.Dados == mes);
            if (nodeMes == null)
            {
                AtualizaArvore();
                nodePacking = Nodes.FirstOrDefault(n => (int)n.Dados == idPacking);
                nodeAno = nodePacking.Nodes.FirstOrDefault(n => (int)n.Dados == ano);
                nodeMes = nodeAno.Nodes.FirstOrDefault(n => (int)n.Dados == mes);
            }

            return nodeMes;
        }

        /// <summary>
        /// Looks up the row by order id and reloads the list once for the selected node when the
        /// row is absent. It can still return null.
        /// </summary>
        private OrdemDeProducaoVM localizaOrdem(int idOrdem)
        {
            var ordem = Ordens.FirstOrDefault(t => t.Id == idOrdem);
            if (ordem == null)
            {
                atualizaListaDeOrdens();
                ordem = Ordens.FirstOrDefault(t => t.Id == idOrdem);
            }

            return ordem;
        }

        /// <summary>
        /// No selection always fails. Several selected orders fail only when
        /// isAceitarSelecaoMultipla is false.
        /// </summary>
        private void validaSelecao(bool isAceitarSelecaoMultipla)
        {
            if (OrdensSelecionadas == null || !OrdensSelecionadas.Any())
            {
                throw new Exception("Nenhuma ordem selecionada!");
            }
            if (!isAceitarSelecaoMultipla && OrdensSelecionadas.Count > 1)
            {
                throw new Exception("Para esta operação selecione apenas uma ordem!");
            }
        }

        /// <summary>
        /// Copies the loaded order's header fields into the list row's DTO and notifies the row, so
        /// the list shows the edit. Null client or packing house ids become 0.
        /// </summary>
        private void adapta(OrdemDeProducaoVM ordemVM)
        {
            ordemVM.Ordem.Id = Ordem.Id;
            ordemVM.Ordem.Data = Ordem.DataDeLancamento;
            ordemVM.Ordem.IdCliente = Ordem.IdCliente.GetValueOrDefault();
            ordemVM.Ordem.NomeDoCliente = Ordem.NomeDoCliente;
            ordemVM.Ordem.IdPackingHouse = Ordem.IdPackingHouse.GetValueOrDefault();
            ordemVM.NotifyAll();
        }

        /// <summary>
        /// Flattens the rows of every group and keeps the checked ones. Total rows never qualify
        /// because their IsSelecionado always returns false.
        /// </summary>
        private List<PalletProduzidoVM> obtemPalletsSelecionados()
        {
            return GruposDePalletsProduzidosVM.
                SelectMany(g => g.Pallets, (g, p) => new
                {
                    g,
                    p
                }).Where(c => c.p.IsSelecionado).Select(c => c.p).ToList();
        }
    }
}
