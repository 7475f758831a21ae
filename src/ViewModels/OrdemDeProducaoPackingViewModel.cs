/*
 * Edits one packing production order DTO through change-notifying properties. Several id setters
 * refresh a matching display name from a cache or a REST call. Setting the product clears all
 * three technical-sheet slots. Each sheet setter fetches the sheet, copies it into the order's own
 * nested types with AtribuiFichaTecnicaNaOrdem, and rebuilds that slot's item collection. The
 * constructor does the same for sheets the order already names. Picker lists are fetched lazily
 * and kept in fields, and SalvaOrdem validates the order before posting it and writing back the
 * returned id and timestamp.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using Domain.entity;
using Facilities.Caches;
using Presentation.Infra.Collections;
using GRBase;
using GRBase.Interfaces;
using GRBase.viewModel;
using MiteZo.Interfaces;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels;

public class OrdemDeProducaoPackingViewModel : VmBase
{
    /// <summary>
    /// Used only to switch between the wait and default cursors and to show caught exceptions.
    /// </summary>
    private readonly IViewServices viewServices = new ViewServices();

    private readonly IOrdemDeProducaoPackingView view;
    /// <summary>
    /// Every bound property reads from and writes to this DTO, and SalvaOrdem posts this same
    /// object, so a setter's change goes straight into what is saved.
    /// </summary>
    private readonly OrdemDeProducaoPackingDTO ordem;
    /// <summary>
    /// Lookup results held by the Cliente, Importador, Produto and Lavoura getters; the id setters
    /// null them so the next read looks up the new id.
    /// </summary>
    private ClienteFornecedorDTO? cliente;
    private ClienteFornecedorDTO? importador;
    private ItemDeEstoqueDTO? produto;
    private Lavoura? lavoura;
    /// <summary>
    /// Filled on first read; fichas is set back to null by IdProduto and IncluiFichaTecnica so
    /// Fichas fetches again.
    /// </summary>
    private List<FichaTecnicaPackingDTO>? fichas;
    private List<PackingHouseDTO>? packinghouses;
    private PackingHouseDTO? packinghouse;
    private List<LavouraProxy>? lavouras;
    private bool modoConsulta;
    /// <summary>
    /// The sheets exactly as the service returned them, kept apart from the copies placed in
    /// ordem.FichaTecnica1..3.
    /// </summary>
    private FichaTecnicaPackingDTO? fichaTecnica1;
    private FichaTecnicaPackingDTO? fichaTecnica2;
    private FichaTecnicaPackingDTO? fichaTecnica3;

    /// <summary>
    /// One collection per sheet slot, rebuilt from the order's copy of that sheet by
    /// carregaItensDaFicha1..3.
    /// </summary>
    public ExtendedObservableCollection<ItemVM> Itens1VM { get; } = new();
    public ExtendedObservableCollection<ItemVM> Itens2VM { get; } = new();
    public ExtendedObservableCollection<ItemVM> Itens3VM { get; } = new();
    public bool IsModoConsulta
    {
        get => modoConsulta;
        set
        {
            if (modoConsulta == value)
                return;
            modoConsulta = value;
            Notify(nameof(IsModoConsulta));
        }
    }
    public DateTime Data
    {
        get => ordem.DataDeLancamento;
        set
        {
            // DateTime.Equals compares ticks only, so a value that differs only in Kind counts as
            // equal and is not written.
            if (DateTime.Equals(Data, value))
                return;
            ordem.DataDeLancamento = value;
            Notify(nameof(Data));
        }
    }

    public string? NomeDaPackingHouse => ordem.NomeDaPackingHouse;

    public int? IdPackingHouse
    {
        get => ordem.IdPackingHouse;
        set
        {
            if (IdPackingHouse == value) return;
            ordem.IdPackingHouse = value;
            // The packing house is fetched on every change, including a change to null; the name
            // is taken from the result, so a null result leaves the name null, which
            // validaPackingHouse reports.
            packinghouse = RestClient.Get<PackingHouseDTO>("PackingAPI/PackingHouse", value);
            ordem.NomeDaPackingHouse = packinghouse?.Nome;
            Notify(nameof(NomeDaPackingHouse));
            Notify(nameof(IdPackingHouse));
        }
    }

    public string? Origem
    {
        get => ordem.Origem;
        set
        {
            if (string.Equals(Origem, value, StringComparison.Ordinal)) return;
            ordem.Origem = value;
            Notify(nameof(Origem));
        }
    }

    public int? IdLavouraDeOrigem
    {
        get => ordem.IdLavouraDeOrigem;
        set
        {
            if (IdLavouraDeOrigem == value) return;
            // The cached field is cleared before the id is written, so the Lavoura getter searches
            // CacheLocal.Lavouras for the new id; Origem then gets its description, or null if
            // nothing matches.
            lavoura = null;
            ordem.IdLavouraDeOrigem = value;
            Origem = Lavoura?.Descricao;
            Notify(nameof(IdLavouraDeOrigem));
        }
    }

    public string? NomeDoCliente => ordem.NomeDoCliente;

    public int? IdCliente
    {
        get => ordem.IdCliente;
        set
        {
            if (IdCliente == value) return;
            ordem.IdCliente = value;
            // The id is written before the cached client is cleared, so the Cliente getter below
            // looks up the new id and its name is copied into the order.
            cliente = null;
            ordem.NomeDoCliente = Cliente?.Nome;
            Notify(nameof(NomeDoCliente));
            Notify(nameof(IdCliente));
        }
    }

    public string? NomeImportador => ordem.NomeImportador;

    public int? IdImportador
    {
        get => ordem.IdImportador;
        set
        {
            if (IdImportador == value) return;
            ordem.IdImportador = value;
            importador = null;
            // A cleared id clears the name too.
            ordem.NomeImportador = Importador?.Nome;
            Notify(nameof(NomeImportador));
            Notify(nameof(IdImportador));
        }
    }

    public string? NomeDoProduto => ordem.NomeDoProduto;

    public int? IdProduto
    {
        get => ordem.IdProduto;
        set
        {
            if (IdProduto == value) return;
            ordem.IdProduto = value;
            produto = null;
            ordem.NomeDoProduto = Produto?.Nome;
            // Dropping the list makes the next Fichas read fetch it again.
            fichas = null;
            // The sheet setters clear each chosen sheet with its items and description.
            IdFichaTecnica1 = null;
            IdFichaTecnica2 = null;
            IdFichaTecnica3 = null;
            Notify(nameof(NomeDoProduto));
            Notify(nameof(IdProduto));
        }
    }

    public string? DescricaoDaFichaTecnica1 => ordem.FichaTecnica1?.Descricao;
    public string? DescricaoDaFichaTecnica2 => ordem.FichaTecnica2?.Descricao;
    public string? DescricaoDaFichaTecnica3 => ordem.FichaTecnica3?.Descricao;

    public int? IdFichaTecnica1
    {
        get => ordem.IdFichaTecnica1;
        set
        {
            if (IdFichaTecnica1 == value) return;
            ordem.IdFichaTecnica1 = value;
            // A cleared id is sent as GetValueOrDefault, that is 0; for example, IdProduto's reset
            // calls this setter with null.
            FichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
            // When the service returns nothing, the order's sheet is cleared.
            AtribuiFichaTecnicaNaOrdem(FichaTecnica1, ordem, 1);
            // The items are built from ordem.FichaTecnica1, the copy made on the line above, so
            // this must run after AtribuiFichaTecnicaNaOrdem.
            carregaItensDaFicha1();
            Notify(nameof(DescricaoDaFichaTecnica1));
            Notify(nameof(IdFichaTecnica1));
        }
    }

    public int? IdFichaTecnica2
    {
        get => ordem.IdFichaTecnica2;
        set
        {
            if (IdFichaTecnica2 == value) return;
            ordem.IdFichaTecnica2 = value;
            // Same steps as IdFichaTecnica1, for slot 2.
            FichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
            AtribuiFichaTecnicaNaOrdem(FichaTecnica2, ordem, 2);
            carregaItensDaFicha2();
            Notify(nameof(DescricaoDaFichaTecnica2));
            Notify(nameof(IdFichaTecnica2));
        }
    }

    public int? IdFichaTecnica3
    {
        get => ordem.IdFichaTecnica3;
        set
        {
            if (IdFichaTecnica3 == value) return;
            ordem.IdFichaTecnica3 = value;
            // Same steps as IdFichaTecnica1, for slot 3.
            FichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
            AtribuiFichaTecnicaNaOrdem(FichaTecnica3, ordem, 3);
            carregaItensDaFicha3();
            Notify(nameof(DescricaoDaFichaTecnica3));
            Notify(nameof(IdFichaTecnica3));
        }
    }

    public string? NomeDoLocalDeArmazenagemEmbalagens => ordem.NomeDoLocalDeArmazenagemEmbalagens;

    public int IdLocalDeArmazenagemEmbalagens
    {
        get => ordem.IdLocalDeArmazenagemEmbalagens;
        set
        {
            if (IdLocalDeArmazenagemEmbalagens == value) return;
            ordem.IdLocalDeArmazenagemEmbalagens = value;
            // The name comes from LocalDeArmazenagemCache and is null when no location has this
            // id; 0 is the value validaLocalEmbalagens treats as unset.
            LocalDeArmazenagemDTO? local = Cache.LocalDeArmazenagemCache.Consulta(ordem.IdLocalDeArmazenagemEmbalagens);
            ordem.NomeDoLocalDeArmazenagemEmbalagens = local?.Nome;
            Notify(nameof(NomeDoLocalDeArmazenagemEmbalagens));
            Notify(nameof(IdLocalDeArmazenagemEmbalagens));
        }
    }

    /// <summary>
    /// Sempre retornará o objeto de ClienteFornecedorDTO do cache, logo, com os dados mais "frescos"
    /// </summary>
    public ClienteFornecedorDTO? Cliente => cliente ??= Cache.ClienteFornecedorCache.Consulta(ordem.IdCliente);

    /// <summary>
    /// Sempre retornará o objeto de ClienteFornecedorDTO do cache, logo, com os dados mais "frescos"
    /// </summary>
    public ClienteFornecedorDTO? Importador => importador ??= Cache.ClienteFornecedorCache.Consulta(ordem.IdImportador);

    /// <summary>
    /// Sempre retornará o objeto de ItemDeEstoqueDTO do cache, logo, com os dados mais "frescos"
    /// </summary>
    public ItemDeEstoqueDTO? Produto => produto ??= Cache.ItemDeEstoqueCache.Consulta(ordem.IdProduto);

    /// <summary>
    /// A Lavoura de Origem será um objeto do modelo do domínio, pois está recebendo tratamento de derivações
    /// </summary>
    public Lavoura? Lavoura => lavoura ??= CacheLocal.Lavouras.FirstOrDefault(l => l.Id == ordem.IdLavouraDeOrigem);

    /// <summary>
    /// Set only by IdFichaTecnica1 and inicializaFichas.
    /// </summary>
    public FichaTecnicaPackingDTO? FichaTecnica1
    {
        get => fichaTecnica1;
        private set
        {
            if (Equals(fichaTecnica1, value)) return;
            fichaTecnica1 = value;
            Notify(nameof(FichaTecnica1));
        }
    }

    public FichaTecnicaPackingDTO? FichaTecnica2
    {
        get => fichaTecnica2;
        private set
        {
            if (Equals(fichaTecnica2, value)) return;
            fichaTecnica2 = value;
            Notify(nameof(FichaTecnica2));
        }
    }

    public FichaTecnicaPackingDTO? FichaTecnica3
    {
        get => fichaTecnica3;
        private set
        {
            if (Equals(fichaTecnica3, value)) return;
            fichaTecnica3 = value;
            Notify(nameof(FichaTecnica3));
        }
    }


    public List<FichaTecnicaPackingDTO> Fichas
    {
        get
        {
            // Fetched once and sorted by description; the full list comes back here without any
            // filter by product.
            return fichas ??= RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas").OrderBy(ficha=> ficha.Descricao).ToList();
        }
    }

    public List<PackingHouseDTO> PackingHouses
    {
        get
        {
            try
            {
                // A cached list is returned without the wait cursor. The finally block still
                // resets the cursor on that path. After a failure the empty list is not stored, so
                // the next read tries the fetch again.
                if (packinghouses != null) return packinghouses;
                viewServices.ShowWaitCursor();
                return packinghouses = RestClient.Get<List<PackingHouseDTO>>("PackingAPI/PackingHouses");
            }
            catch (Exception)
            {
                return new();
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }
    }

    public List<ClienteFornecedorDTO> Clientes => Cache.ClienteFornecedorCache.Clientes;
    /// <summary>
    /// Rebuilt on each read, keeping only cached items of the fruit-production stock type.
    /// </summary>
    public List<ItemDeEstoqueDTO> Produtos => Cache.ItemDeEstoqueCache.Itens.Where(p => p.Tipo == TipoDeEstoqueVO.ProdutoDaFruticultura).ToList();
    /// <summary>
    /// Fetched once with the product's culture id at the time of the first read, or 0 when there is
    /// no product; nothing in this class sets lavouras back to null.
    /// </summary>
    public List<LavouraProxy> Lavouras => lavouras ??= RestClient.Get<List<LavouraProxy>>("PlanejamentoAgricolaAPI/LavourasAColherDaCultura", Produto?.IdCultura ?? 0);
    /// <summary>
    /// Only locations that store packaging, sorted by name, rebuilt on each read.
    /// </summary>
    public List<LocalDeArmazenagemDTO> LocaisDeArmazenagem => Cache.LocalDeArmazenagemCache.Locais
        .Where(local => local.ArmazenaEmbalagens)
        .OrderBy(local => local.Nome)
        .ToList();

    public OrdemDeProducaoPackingViewModel(IOrdemDeProducaoPackingView view, OrdemDeProducaoPackingDTO ordem)
    {
        this.ordem = ordem;
        this.view = view;
        // The order stores only sheet ids, so the sheets are loaded here to fill the descriptions
        // and item grids before the view uses them.
        inicializaFichas();
        viewServices.ShowDefaultCursor();
    }

    /// <summary>
    /// Hands the view an empty sheet with product id 0 and an empty item list. The picker list is
    /// dropped and Fichas notified only when the view's editor returns true; errors are shown
    /// rather than thrown.
    /// </summary>
    public void IncluiFichaTecnica()
    {
        try
        {
            FichaTecnicaPackingDTO ficha = new FichaTecnicaPackingDTO
            {
                Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO{ Id = 0 },
                Itens = new()
            };

            if (!view.EditaFichaTecnica(ficha, false)) return;
            fichas = null;
            notify(nameof(Fichas));
        }
        catch (Exception err)
        {
            viewServices.ShowError(err);
        }
        finally
        {
            viewServices.ShowDefaultCursor();
        }
    }

    /// <summary>
    /// Copies the fetched sheet into the order's own nested DTO types, so the order holds its own
    /// sheet, product and unit objects; a null sheet clears the slot. numeroFicha must be 1, 2 or 3;
    /// any other value throws after the copy is built.
    /// </summary>
    public void AtribuiFichaTecnicaNaOrdem(FichaTecnicaPackingDTO? fichaOrigem, OrdemDeProducaoPackingDTO? ordemDestino, int numeroFicha)
    {
        // 🔸 Validações iniciais
        if (ordemDestino == null)
            return;

        // 🔸 Cria o objeto da ficha de destino com o mapeamento completo
        var fichaDestino = fichaOrigem == null ? null : new OrdemDeProducaoPackingDTO.FichaTecnicaDTO
        {
            Id = fichaOrigem.Id,
            Descricao = fichaOrigem.Descricao,
            Produto = new OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
            {
                Id = fichaOrigem.Produto.Id,
                Nome = fichaOrigem.Produto.Nome,
                UnidadeDeMedida = new OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                {
                    Id = fichaOrigem.Produto.UnidadeDeMedida.Id,
                    Abreviatura = fichaOrigem.Produto.UnidadeDeMedida.Abreviatura
                }
            },
            Itens = fichaOrigem.Itens?.Select(item => new OrdemDeProducaoPackingDTO.ItemDTO
            {
                Id = item.Id,
                Quantidade = item.Quantidade,
                ItemDeEstoque = new OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
                {
                    Id = item.ItemDeEstoque.Id,
                    Nome = item.ItemDeEstoque.Nome,
                    UnidadeDeMedida = new OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                    {
                        Id = item.ItemDeEstoque.UnidadeDeMedida.Id,
                        Abreviatura = item.ItemDeEstoque.UnidadeDeMedida.Abreviatura
                    }
                }
            }).ToList()
        };

        // 🔸 Atribui corretamente ao slot correspondente
        switch (numeroFicha)
        {
            // For example, the IdFichaTecnica2 setter passes 2, so only ordemDestino.FichaTecnica2
            // is replaced and the other two slots keep their copies.
            case 1:
                ordemDestino.FichaTecnica1 = fichaDestino;
                break;
            case 2:
                ordemDestino.FichaTecnica2 = fichaDestino;
                break;
            case 3:
                ordemDestino.FichaTecnica3 = fichaDestino;
                break;
            default:
                throw new ArgumentException("Número da ficha inválido. Deve ser 1, 2 ou 3.", nameof(numeroFicha));
        }
    }

    /// <summary>
    /// Offers the active clients from the cache; the chosen id goes through the IdImportador
    /// setter, which also refreshes the importer's name.
    /// </summary>
    public void SelecionaImportador()
    {
        try
        {
            List<ClienteFornecedorDTO> lista = Cache.ClienteFornecedorCache.ClientesAtivos;
            IdImportador = view.SelecionaCliente(lista);
        }
        catch (Exception e)
        {
            viewServices.ShowError(e);
        }
        finally
        {
            viewServices.ShowDefaultCursor();
        }
    }

    public void RemoveImportador()
    {
        // Going through the setter clears the importer name along with the id.
        IdImportador = null;
        notify(nameof(IdImportador));
    }

    public void SelecionaLavoura()
    {
        try
        {
            viewServices.ShowWaitCursor();
            // The lavouras are fetched again here rather than taken from the cached Lavouras list.
            // They are narrowed to the product's culture and sorted by year and season, then farm,
            // then plot.
            LavouraProxy? lavoura = view.SelecionaLavoura(
                RestClient.Get<List<LavouraProxy>>("PlanejamentoAgricolaAPI/LavourasAColherDaCultura", Produto?.IdCultura ?? 0)
                    .Where(l=> l.IdCultura == Produto?.IdCultura)
                    .OrderBy(l=> l.AnoESafra)
                    .ThenBy(l=> l.NomeDaFazenda)
                    .ThenBy(l=> l.CodigoENomeDoTalhao)
                .ToList()
            );
            // A cancelled choice leaves the current origin unchanged.
            if (lavoura == null) return;
            IdLavouraDeOrigem = lavoura.Id;
        }
        catch (Exception e)
        {
            viewServices.ShowError(e);
        }
        finally
        {
            viewServices.ShowDefaultCursor();
        }
    }

    public bool SalvaOrdem()
    {
        try
        {
            // validaFormulario fills the errors, and any error stops the save before the wait
            // cursor and the POST.
            validaFormulario();
            if (HasErrors) return false;

            viewServices.ShowWaitCursor();
            // On success the server's id and timestamp are written back into the order, so a later
            // save posts them with it.
            IdentificadorDTO id = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", ordem);
            ordem.Id = id.Id;
            ordem.TimeStamp = id.TimeStamp;
            return true;
        }
        catch (Exception e)
        {
            viewServices.ShowError(e);
            return false;
        }
        finally
        {
            viewServices.ShowDefaultCursor();
        }
    }

    /// <summary>
    /// The collection is cleared first, so an emptied slot leaves an empty grid.
    /// </summary>
    private void carregaItensDaFicha1()
    {
        Itens1VM.ClearAll();
        if(ordem.FichaTecnica1 == null) return;
        foreach (OrdemDeProducaoPackingDTO.ItemDTO item in ordem.FichaTecnica1.Itens)
        {
            Itens1VM.AddItem(new ItemVM(item));
        }
    }
    /// <summary>
    /// Same as carregaItensDaFicha1, for slot 2.
    /// </summary>
    private void carregaItensDaFicha2()
    {
        Itens2VM.ClearAll();
        if(ordem.FichaTecnica2 == null) return;
        foreach (OrdemDeProducaoPackingDTO.ItemDTO item in ordem.FichaTecnica2.Itens)
        {
            Itens2VM.AddItem(new ItemVM(item));
        }
    }
    /// <summary>
    /// Same as carregaItensDaFicha1, for slot 3.
    /// </summary>
    private void carregaItensDaFicha3()
    {
        Itens3VM.ClearAll();
        if(ordem.FichaTecnica3 == null) return;
        foreach (OrdemDeProducaoPackingDTO.ItemDTO item in ordem.FichaTecnica3.Itens)
        {
            Itens3VM.AddItem(new ItemVM(item));
        }
    }
    /// <summary>
    /// Called only from the constructor; unlike the setters, it skips empty slots, so no request is
    /// made for them.
    /// </summary>
    private void inicializaFichas()
    {
        //Carrega na memória os objetos, pois no BD só estão representados por ID.
        if (ordem.IdFichaTecnica1 != null)
        {
            // The private FichaTecnica1 setter is used directly, because IdFichaTecnica1 would
            // return early: the id already equals the order's.
            FichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica1.Value);
            AtribuiFichaTecnicaNaOrdem(FichaTecnica1, ordem, 1);
            carregaItensDaFicha1();
        }
        if (ordem.IdFichaTecnica2 != null)
        {
            FichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica2.Value);
            AtribuiFichaTecnicaNaOrdem(FichaTecnica2, ordem, 2);
            carregaItensDaFicha2();
        }
        if (ordem.IdFichaTecnica3 != null)
        {
            FichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica3.Value);
            AtribuiFichaTecnicaNaOrdem(FichaTecnica3, ordem, 3);
            carregaItensDaFicha3();
        }
    }
    /// <summary>
    /// Each check clears and re-adds only its own keys. Per the messages, the sheets, packing
    /// house, client, product and packaging location are all required.
    /// </summary>
    private void validaFormulario()
    {
        errors.Clear();
        validaFichasTecnicas();
        validaPackingHouse();
        validaCliente();
        validaProduto();
        validaLocalEmbalagens();
    }

    private void validaFichasTecnicas()
    {
        RemoveErrors(nameof(DescricaoDaFichaTecnica1));
        RemoveErrors(nameof(DescricaoDaFichaTecnica2));
        RemoveErrors(nameof(DescricaoDaFichaTecnica3));

        string? ficha1 = ordem.FichaTecnica1?.Descricao;
        string? ficha2 = ordem.FichaTecnica2?.Descricao;
        string? ficha3 = ordem.FichaTecnica3?.Descricao;

        // Example: descriptions null, "  " and "" are all blank, so the error is added and the id
        // check is skipped.
        bool todasVazias = string.IsNullOrWhiteSpace(ficha1)
                          && string.IsNullOrWhiteSpace(ficha2)
                          && string.IsNullOrWhiteSpace(ficha3);

        if (todasVazias)
        {
            // The error always goes on the first slot's description, whichever slots are empty.
            AddError(nameof(DescricaoDaFichaTecnica1), "É necessário informar ao menos 1 ficha técnica.");
            RaiseErrorsChanged(nameof(DescricaoDaFichaTecnica1));
            return;
        }

        // Second check on the ids: a sheet object can still be present in the order without its
        // id.
        bool todosIdsVazios = !IdFichaTecnica1.HasValue
                     && !IdFichaTecnica2.HasValue
                     && !IdFichaTecnica3.HasValue;

        if (todosIdsVazios)
        {
            AddError(nameof(DescricaoDaFichaTecnica1), "É necessário informar ao menos 1 ficha técnica.");
            RaiseErrorsChanged(nameof(DescricaoDaFichaTecnica1));
        }
    }

    private void validaPackingHouse()
    {
        RemoveErrors(nameof(NomeDaPackingHouse));
        // The name is checked rather than the id, so an id whose packing-house fetch returned
        // nothing also fails here.
        if (string.IsNullOrWhiteSpace(ordem.NomeDaPackingHouse))
        {
            AddError(nameof(NomeDaPackingHouse), "Informação obrigatória");
            RaiseErrorsChanged(nameof(NomeDaPackingHouse));
        }
    }

    private void validaCliente()
    {
        RemoveErrors(nameof(NomeDoCliente));
        // The name is filled from the client cache by the IdCliente setter, so an id not found in
        // the cache fails here.
        if (string.IsNullOrWhiteSpace(ordem.NomeDoCliente))
        {
            AddError(nameof(NomeDoCliente), "Informação obrigatória");
            RaiseErrorsChanged(nameof(NomeDoCliente));
        }
    }

    private void validaProduto()
    {
        RemoveErrors(nameof(NomeDoProduto));
        // The name comes from the stock-item cache through the IdProduto setter; an unknown id
        // leaves it empty and fails here.
        if (string.IsNullOrWhiteSpace(ordem.NomeDoProduto))
        {
            AddError(nameof(NomeDoProduto), "Informação obrigatória");
            RaiseErrorsChanged(nameof(NomeDoProduto));
        }
    }

    private void validaLocalEmbalagens()
    {
        RemoveErrors(nameof(IdLocalDeArmazenagemEmbalagens));
        // The property is a non-nullable int, so 0 stands for no location chosen.
        if (ordem.IdLocalDeArmazenagemEmbalagens == 0)
        {
            AddError(nameof(IdLocalDeArmazenagemEmbalagens), "Informação obrigatória");
            RaiseErrorsChanged(nameof(IdLocalDeArmazenagemEmbalagens));
        }
    }

    /// <summary>
    /// Read-only row for one item of a sheet copy held by the order; Produto shows the stock item's
    /// name and Quantidade its quantity.
    /// </summary>
    public class ItemVM : VmBase
    {
        public OrdemDeProducaoPackingDTO.ItemDTO Item { get; }
        public int Id => Item.Id;
        public string Produto => Item.ItemDeEstoque.Nome;
        public decimal Quantidade => Item.Quantidade;

        public ItemVM(OrdemDeProducaoPackingDTO.ItemDTO item)
        {
            Item = item;
        }
    }

}
