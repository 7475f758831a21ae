// Stand-in for the program's server: the data it holds in memory and the work each call does.
// Master data comes from seed.json; everything else starts empty and is created through the calls.
// A refusal is an Exception whose message Program.cs sends back to the client.
using DataTransfer.DTO;
using Domain.entity;
using Newtonsoft.Json;
using O = DataTransfer.DTO.OrdemDeProducaoPackingDTO;
using Caixa = DataTransfer.DTO.PalletDaProducaoPackingDTO.CaixaPackingDTO;

namespace PackingApi
{
    /// <summary>
    /// The lists served as GET Cadastros/{property name}.
    /// </summary>
    public class Cadastros
    {
        public List<ClienteFornecedorDTO> ClientesFornecedores { get; set; }
        public List<ItemDeEstoqueDTO> ItensDeEstoque { get; set; }
        public List<LocalDeArmazenagemDTO> LocaisDeArmazenagem { get; set; }
        public List<EmpresaDTO> Empresas { get; set; }
        public List<AnoAgricolaDTO> AnosAgricolas { get; set; }
        public Dictionary<string, string> ParametrosDeSistema { get; set; }
        public List<LavouraDoCadastro> Lavouras { get; set; }
        public List<VariedadeDTO> Variedades { get; set; }
        public List<InscricaoEstadualDTO> InscricoesEstaduais { get; set; }
        public List<NaturezaDeOperacaoDTO> NaturezasDeOperacoes { get; set; }
        public List<OperacaoAgricolaDTO> OperacoesAgricolas { get; set; }
    }

    /// <summary>
    /// A field as the farm planning holds it: the client reads it both as Lavoura and as LavouraProxy.
    /// </summary>
    public class LavouraDoCadastro : Lavoura
    {
        public int IdCultura { get; set; }
        public string AnoESafra { get; set; }
        public string NomeDaFazenda { get; set; }
        public string CodigoENomeDoTalhao { get; set; }
    }

    public class EstoqueDeEmbalagem
    {
        public int IdItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public decimal Quantidade { get; set; }
    }

    public class Dados
    {
        public Cadastros Cadastros { get; set; }
        public List<PackingHouseDTO> PackingHouses { get; set; }
        public List<CondutorDTO> Condutores { get; set; }
        public List<int> Permissoes { get; set; }
        public Dictionary<string, string> Preferencias { get; set; }
        /// <summary>Packaging stock at each storage place before the first order.</summary>
        public List<EstoqueDeEmbalagem> Estoques { get; set; }

        public string SessionId { get; } = Guid.NewGuid().ToString("N");

        private int ultimoId;
        private int ultimaCaixa;
        private readonly List<O> ordens = new();
        private readonly Dictionary<int, EntradaDeMateriaPrimaPackingDTO> entradas = new();
        private readonly List<DescarteDeMateriaPrimaPackingDTO> descartes = new();
        private readonly List<PalletDaProducaoPackingDTO> pallets = new();
        // Highest pallet number used per packing house; a deleted pallet's number is not reused.
        private readonly Dictionary<int, int> numerosDePallets = new();
        private readonly List<FichaTecnicaPackingDTO> fichas = new();
        private readonly List<EmbaladeiraDTO> embaladeiras = new();
        private readonly Dictionary<int, ExpedicaoPackingDTO> expedicoes = new();
        private readonly List<ConfirmacaoDeEntregaPackingDTO> confirmacoes = new();
        private readonly List<NotaFiscalDeSaidaDTO> notas = new();
        private readonly List<(int IdOrdem, O.NotaFiscalDeSaidaDTO Nota)> notasDasOrdens = new();
        // Remittance invoice of each pallet, by pallet id.
        private readonly Dictionary<int, O.NotaFiscalDeRemessaDTO> remessas = new();

        public static Dados Carrega(string arquivo)
        {
            return JsonConvert.DeserializeObject<Dados>(File.ReadAllText(arquivo));
        }

        // ORDERS

        public ArvoreDeOrdensDeProducaoPackingDTO Arvore()
        {
            return new ArvoreDeOrdensDeProducaoPackingDTO
            {
                PackingHouses = PackingHouses.Select(p => new ArvoreDeOrdensDeProducaoPackingDTO.PackingHouseDTO
                {
                    IdPackingHouse = p.Id,
                    NomeDaPackingHouse = p.Nome,
                    Anos = ordens.Where(o => o.IdPackingHouse == p.Id).GroupBy(o => o.DataDeLancamento.Year).OrderBy(g => g.Key)
                        .Select(g => new ArvoreDeOrdensDeProducaoPackingDTO.AnoDTO
                        {
                            Ano = g.Key,
                            Meses = g.Select(o => o.DataDeLancamento.Month).Distinct().OrderBy(m => m)
                                .Select(m => new ArvoreDeOrdensDeProducaoPackingDTO.MesDTO { Mes = m }).ToList()
                        }).ToList()
                }).ToList()
            };
        }

        public OrdensDeProducaoPackingDTO Lista(int idPacking, int? ano, int? mes)
        {
            return new OrdensDeProducaoPackingDTO
            {
                Ordens = ordens
                    .Where(o => o.IdPackingHouse == idPacking && (ano == null || o.DataDeLancamento.Year == ano) && (mes == null || o.DataDeLancamento.Month == mes))
                    .OrderBy(o => o.DataDeLancamento).ThenBy(o => o.Id)
                    .Select(o => new OrdensDeProducaoPackingDTO.OrdemDTO
                    {
                        Id = o.Id,
                        Data = o.DataDeLancamento,
                        IdPackingHouse = idPacking,
                        IdCliente = o.IdCliente ?? 0,
                        NomeDoCliente = o.NomeDoCliente
                    }).ToList()
            };
        }

        /// <summary>
        /// The whole order: its header as saved and every part worked out from the data held.
        /// </summary>
        public O Ordem(int id)
        {
            var gravada = ordens.FirstOrDefault(o => o.Id == id);
            if (gravada == null)
            {
                return null;
            }
            var ordem = copia<O>(gravada);
            ordem.FichaTecnica1 = fichaDaOrdem(ordem.IdFichaTecnica1);
            ordem.FichaTecnica2 = fichaDaOrdem(ordem.IdFichaTecnica2);
            ordem.FichaTecnica3 = fichaDaOrdem(ordem.IdFichaTecnica3);
            ordem.EntradasDeMateriaPrima = entradas.Where(e => e.Value.IdOrdemDeProducao == id).Select(e =>
            {
                var entrada = copia<O.EntradaDeMateriaPrimaDTO>(e.Value);
                entrada.Id = e.Key;
                return entrada;
            }).ToList();
            ordem.Descartes = copia<O.DescarteDeMateriaPrimaPackingDTO>(Descarte(id) ?? new DescarteDeMateriaPrimaPackingDTO());
            var palletsDaOrdem = pallets.Where(p => p.IdOrdemDeProducao == id).OrderBy(p => p.NumeroDoPallet).ToList();
            ordem.RegistroDaProducao = palletsDaOrdem.Select(palletDaOrdem).ToList();
            ordem.ProducaoDasEmbaladeiras = caixas(palletsDaOrdem).GroupBy(c => c.Caixa.IdEmbaladeira).Select(g => new O.ProducaoPorEmbaladeiraDTO
            {
                IdEmbaladeira = g.Key,
                NomeDoFuncionario = nomeDaEmbaladeira(g.First().Caixa),
                Producao = g.Sum(c => c.Pallet.PesoDaFichaTecnica)
            }).OrderByDescending(p => p.Producao).ToList();
            ordem.MovimentosDeEmbalagens = movimentos(gravada);
            ordem.Expedicoes = expedicoes.Where(e => e.Value.IdOrdemDeProducao == id).Select(e =>
            {
                var expedicao = copia<O.ExpedicaoDTO>(e.Value);
                expedicao.Id = e.Key;
                expedicao.Pallets = palletsDaOrdem.Where(p => p.IdExpedicao == e.Key).Select(palletDaOrdem).ToList();
                return expedicao;
            }).ToList();
            ordem.PalletsConfirmados = ordem.RegistroDaProducao.Where(p => confirmacoes.Any(c => c.IdPalletDaProducao == p.Id)).ToList();
            ordem.NotasFiscaisDeSaida = notasDasOrdens.Where(n => n.IdOrdem == id).Select(n => n.Nota).ToList();
            return ordem;
        }

        public IdentificadorDTO SalvaOrdem(O ordem)
        {
            var packingHouse = PackingHouses.FirstOrDefault(p => p.Id == ordem.IdPackingHouse) ?? throw new Exception("Packing house não informada!");
            var gravada = ordens.FirstOrDefault(o => o.Id == ordem.Id);
            if (ordem.Id != 0 && gravada == null)
            {
                throw new Exception($"Ordem de produção {ordem.Id} não encontrada!");
            }
            if (gravada != null && gravada.TimeStamp != ordem.TimeStamp)
            {
                throw new Exception("A ordem foi alterada por outro usuário. Recarregue-a e tente novamente.");
            }
            if (ordem.Id == 0)
            {
                ordem.Id = novoId();
            }
            ordem.NomeDaPackingHouse = packingHouse.Nome;
            ordem.TimeStamp = DateTime.UtcNow.Ticks;
            ordens.Remove(gravada);
            ordens.Add(ordem);
            return new IdentificadorDTO { Id = ordem.Id, TimeStamp = ordem.TimeStamp };
        }

        /// <summary>
        /// Deletes the orders with everything recorded under them.
        /// </summary>
        public void ExcluiOrdens(int?[] ids)
        {
            foreach (var id in ids.OfType<int>().Select(ordemGravada).ToList().Select(o => o.Id))
            {
                var idsDosPallets = pallets.Where(p => p.IdOrdemDeProducao == id).Select(p => p.Id).ToList();
                ordens.RemoveAll(o => o.Id == id);
                foreach (var entrada in entradas.Where(e => e.Value.IdOrdemDeProducao == id).ToList())
                {
                    entradas.Remove(entrada.Key);
                }
                foreach (var expedicao in expedicoes.Where(e => e.Value.IdOrdemDeProducao == id).ToList())
                {
                    expedicoes.Remove(expedicao.Key);
                }
                descartes.RemoveAll(d => d.IdOrdemDeProducao == id);
                pallets.RemoveAll(p => p.IdOrdemDeProducao == id);
                confirmacoes.RemoveAll(c => c.IdOrdemDeProducao == id);
                notasDasOrdens.RemoveAll(n => n.IdOrdem == id);
                idsDosPallets.ForEach(p => remessas.Remove(p));
            }
        }

        // RAW MATERIAL AND DISCARDS

        public void SalvaEntrada(EntradaDeMateriaPrimaPackingDTO entrada)
        {
            ordemGravada(entrada.IdOrdemDeProducao);
            entradas[novoId()] = entrada;
        }

        public void ExcluiEntrada(int id)
        {
            if (!entradas.Remove(id))
            {
                throw new Exception($"Entrada de matéria-prima {id} não encontrada!");
            }
        }

        public DescarteDeMateriaPrimaPackingDTO Descarte(int idOrdem)
        {
            return descartes.FirstOrDefault(d => d.IdOrdemDeProducao == idOrdem);
        }

        /// <summary>
        /// One record per order: a second save replaces the first.
        /// </summary>
        public void SalvaDescarte(DescarteDeMateriaPrimaPackingDTO descarte)
        {
            ordemGravada(descarte.IdOrdemDeProducao);
            descarte.Id = Descarte(descarte.IdOrdemDeProducao)?.Id ?? novoId();
            descartes.RemoveAll(d => d.IdOrdemDeProducao == descarte.IdOrdemDeProducao);
            descartes.Add(descarte);
        }

        // PALLETS AND BOXES

        public List<PalletDaProducaoPackingDTO> Pallets(int idOrdem)
        {
            return pallets.Where(p => p.IdOrdemDeProducao == idOrdem).OrderBy(p => p.NumeroDoPallet).ToList();
        }

        public PalletDaProducaoPackingDTO Pallet(int id)
        {
            return pallets.FirstOrDefault(p => p.Id == id);
        }

        public int NumeroDoPallet(int idPacking)
        {
            return numerosDePallets.GetValueOrDefault(idPacking);
        }

        /// <summary>
        /// Inserts new pallets, each with its packing house's next number, and updates the header of
        /// saved ones (their boxes change only through SalvaPallet and RemoveCaixas). Returns one
        /// identifier per pallet, in input order, with the pallet's number in Dados.
        /// </summary>
        public List<IdentificadorDTO> SalvaPallets(List<PalletDaProducaoPackingDTO> lista)
        {
            foreach (var pallet in lista)
            {
                var gravado = Pallet(pallet.Id);
                if (pallet.Id == 0)
                {
                    ordemGravada(pallet.IdOrdemDeProducao);
                }
                else if (gravado == null)
                {
                    throw new Exception($"Pallet {pallet.Id} não encontrado!");
                }
                else if (gravado.IdExpedicao != null && pallet.IdExpedicao != gravado.IdExpedicao)
                {
                    throw new Exception($"O pallet {gravado.NumeroDoPallet} já foi expedido!");
                }
            }
            return lista.Select(pallet =>
            {
                var gravado = Pallet(pallet.Id);
                if (gravado == null)
                {
                    pallet.Id = novoId();
                    pallet.NumeroDoPallet = numerosDePallets[pallet.IdPackingHouse] = NumeroDoPallet(pallet.IdPackingHouse) + 1;
                    pallet.CaixasDetalhadas ??= new List<Caixa>();
                }
                else
                {
                    pallet.NumeroDoPallet = gravado.NumeroDoPallet;
                    pallet.IdOrdemDeProducao = gravado.IdOrdemDeProducao;
                    pallet.IdPackingHouse = gravado.IdPackingHouse;
                    pallet.CaixasDetalhadas = gravado.CaixasDetalhadas;
                    pallet.DataDaBipagem = gravado.DataDaBipagem;
                    pallets.Remove(gravado);
                }
                pallet.Caixas = pallet.CaixasDetalhadas.Count;
                pallet.Volume = pallet.Caixas * pallet.PesoDaFichaTecnica;
                pallets.Add(pallet);
                return new IdentificadorDTO { Id = pallet.Id, Dados = pallet.NumeroDoPallet.ToString() };
            }).ToList();
        }

        /// <summary>
        /// Stores the boxes scanned onto a pallet. Boxes already on another pallet are refused: their
        /// ids come back in Dados and nothing is saved.
        /// </summary>
        public IdentificadorDTO SalvaPallet(PalletDaProducaoPackingDTO pallet)
        {
            var gravado = Pallet(pallet.Id) ?? throw new Exception($"Pallet {pallet.Id} não encontrado!");
            var novas = (pallet.CaixasDetalhadas ?? new List<Caixa>()).GroupBy(c => c.Id).Select(g => g.First()).ToList();
            var deOutrosPallets = caixas(pallets.Where(p => p.Id != gravado.Id)).Select(c => c.Caixa.Id).Intersect(novas.Select(c => c.Id)).ToList();
            if (deOutrosPallets.Any())
            {
                return new IdentificadorDTO { Id = gravado.Id, Dados = string.Join(",", deOutrosPallets) };
            }
            gravado.CaixasDetalhadas = novas;
            gravado.Caixas = novas.Count;
            gravado.Volume = novas.Count * gravado.PesoDaFichaTecnica;
            gravado.DataDaBipagem = pallet.DataDaBipagem ?? DateTime.Now;
            return new IdentificadorDTO { Id = gravado.Id, Dados = "" };
        }

        public void RemoveCaixas(IEnumerable<int> idsDosPallets)
        {
            foreach (var pallet in idsDosPallets.Select(id => Pallet(id) ?? throw new Exception($"Pallet {id} não encontrado!")).ToList())
            {
                pallet.CaixasDetalhadas = new List<Caixa>();
                pallet.Caixas = 0;
                pallet.Volume = 0;
                pallet.DataDaBipagem = null;
            }
        }

        public void DeletaPallets(IEnumerable<int> ids)
        {
            var lista = ids.Select(id => Pallet(id) ?? throw new Exception($"Pallet {id} não encontrado!")).ToList();
            var expedido = lista.FirstOrDefault(p => p.IdExpedicao != null);
            if (expedido != null)
            {
                throw new Exception($"O pallet {expedido.NumeroDoPallet} já foi expedido e não pode ser excluído!");
            }
            lista.ForEach(p => pallets.Remove(p));
        }

        public List<int> GeraIdsDeNovasCaixas(int quantidade)
        {
            if (quantidade <= 0)
            {
                throw new Exception("Informe um número de etiquetas maior que zero!");
            }
            var ids = Enumerable.Range(ultimaCaixa + 1, quantidade).ToList();
            ultimaCaixa += quantidade;
            return ids;
        }

        // TECHNICAL SHEETS

        public List<FichaTecnicaPackingDTO> Fichas()
        {
            return fichas.OrderBy(f => f.Descricao).ToList();
        }

        public FichaTecnicaPackingDTO Ficha(int id)
        {
            return fichas.FirstOrDefault(f => f.Id == id);
        }

        public FichaTecnicaPackingDTO FichaPelaDescricao(string descricao)
        {
            return fichas.FirstOrDefault(f => igual(f.Descricao, descricao));
        }

        public List<FichaTecnicaPackingDTO> FichasDaOrdem(int idOrdem)
        {
            var ordem = ordens.FirstOrDefault(o => o.Id == idOrdem);
            return new[] { ordem?.IdFichaTecnica1, ordem?.IdFichaTecnica2, ordem?.IdFichaTecnica3 }.OfType<int>().Distinct().Select(Ficha).Where(f => f != null).ToList();
        }

        /// <summary>
        /// Inserts (Id 0, or an Id not yet used) or replaces a sheet and its item lines. The
        /// description must be unique; product and items take their names and units from the stock items.
        /// </summary>
        public IdentificadorDTO SalvaFicha(FichaTecnicaPackingDTO ficha)
        {
            ficha.Descricao = ficha.Descricao?.Trim();
            if (string.IsNullOrEmpty(ficha.Descricao))
            {
                throw new Exception("Informe a descrição da ficha técnica!");
            }
            if (fichas.Any(f => f.Id != ficha.Id && igual(f.Descricao, ficha.Descricao)))
            {
                throw new Exception($"Descrição já utilizada por outra ficha técnica: {ficha.Descricao}");
            }
            ficha.Produto = itemDaFicha(ficha.Produto?.Id ?? 0);
            ficha.Itens ??= new List<FichaTecnicaPackingDTO.ItemDTO>();
            ficha.Id = ficha.Id == 0 ? novoId() : ficha.Id;
            ultimoId = Math.Max(ultimoId, ficha.Id);
            foreach (var item in ficha.Itens)
            {
                item.Id = item.Id == 0 ? novoId() : item.Id;
                item.IdFichaTecnica = ficha.Id;
                item.ItemDeEstoque = itemDaFicha(item.ItemDeEstoque?.Id ?? item.IdItemDeEstoque);
                item.IdItemDeEstoque = item.ItemDeEstoque.Id;
            }
            fichas.RemoveAll(f => f.Id == ficha.Id);
            fichas.Add(ficha);
            return new IdentificadorDTO { Id = ficha.Id };
        }

        public void ExcluiFichas(int[] ids)
        {
            foreach (var id in ids)
            {
                var ordem = ordens.FirstOrDefault(o => o.IdFichaTecnica1 == id || o.IdFichaTecnica2 == id || o.IdFichaTecnica3 == id);
                if (ordem != null)
                {
                    throw new Exception($"A ficha técnica {id} é usada pela ordem de produção {ordem.Id} e não pode ser excluída!");
                }
            }
            fichas.RemoveAll(f => ids.Contains(f.Id));
        }

        // PACKERS

        public List<EmbaladeiraDTO> Embaladeiras()
        {
            return embaladeiras.OrderBy(e => e.Nome).ToList();
        }

        public EmbaladeiraDTO Embaladeira(int id)
        {
            return embaladeiras.FirstOrDefault(e => e.Id == id);
        }

        public void SalvaEmbaladeira(EmbaladeiraDTO embaladeira)
        {
            embaladeira.Nome = embaladeira.Nome?.Trim();
            if (string.IsNullOrEmpty(embaladeira.Nome))
            {
                throw new Exception("Informe o nome da embaladeira!");
            }
            if (embaladeiras.Any(e => e.Id != embaladeira.Id && igual(e.Nome, embaladeira.Nome)))
            {
                throw new Exception($"Nome já utilizado por outra embaladeira: {embaladeira.Nome}");
            }
            if (embaladeira.IdFuncionario != null && embaladeiras.Any(e => e.Id != embaladeira.Id && e.IdFuncionario == embaladeira.IdFuncionario))
            {
                throw new Exception("Funcionário já vinculado a outra embaladeira!");
            }
            embaladeira.NomeDoFuncionario = Cadastros.ClientesFornecedores.FirstOrDefault(c => c.Id == embaladeira.IdFuncionario)?.Nome;
            embaladeira.NomeDaPackingHouse = PackingHouses.FirstOrDefault(p => p.Id == embaladeira.IdPackingHouse)?.Nome;
            embaladeira.Id = embaladeira.Id == 0 ? novoId() : embaladeira.Id;
            embaladeiras.RemoveAll(e => e.Id == embaladeira.Id);
            embaladeiras.Add(embaladeira);
        }

        public void ExcluiEmbaladeiras(int[] ids)
        {
            embaladeiras.RemoveAll(e => ids.Contains(e.Id));
        }

        /// <summary>
        /// Kilograms and boxes each packer scanned on the day at the packing house, highest kg first.
        /// </summary>
        public RankingDasEmbaladeirasDTO Ranking(DateTime data, int idPacking)
        {
            return new RankingDasEmbaladeirasDTO
            {
                Embaladeiras = caixas(pallets.Where(p => p.IdPackingHouse == idPacking))
                    .Where(c => c.Caixa.DataEHoraDaBipagem.Date == data.Date)
                    .GroupBy(c => c.Caixa.IdEmbaladeira)
                    .Select(g => new RankingDasEmbaladeirasDTO.EmbaladeiraDTO
                    {
                        Id = g.Key,
                        Nome = nomeDaEmbaladeira(g.First().Caixa),
                        ProducaoCaixas = g.Count(),
                        ProducaoKg = g.Sum(c => c.Pallet.PesoDaFichaTecnica)
                    }).OrderByDescending(e => e.ProducaoKg).ToList()
            };
        }

        // SHIPMENTS, CONFIRMATIONS AND INVOICES

        public IdentificadorDTO SalvaExpedicao(ExpedicaoPackingDTO expedicao)
        {
            ordemGravada(expedicao.IdOrdemDeProducao);
            // A saved shipment's Id updates it; a new one gets the next Id.
            var id = expedicoes.ContainsKey(expedicao.Id) ? expedicao.Id : novoId();
            expedicoes[id] = expedicao;
            return new IdentificadorDTO { Id = id };
        }

        /// <summary>
        /// The remittance note of a shipment: one row per technical sheet of its pallets.
        /// </summary>
        public NotaDeRemessaDeUvaDTO NotaDeRemessa(int idExpedicao)
        {
            if (!expedicoes.TryGetValue(idExpedicao, out var expedicao))
            {
                return null;
            }
            var ordem = ordemGravada(expedicao.IdOrdemDeProducao);
            var packingHouse = PackingHouses.FirstOrDefault(p => p.Id == expedicao.IdPackingHouseDeOrigem);
            var itens = pallets.Where(p => p.IdExpedicao == idExpedicao).GroupBy(p => p.IdFichaTecnica).Select(g => new NotaDeRemessaDeUvaDTO.ItemDTO
            {
                DescricaoDoProduto = g.First().DescricaoDaFichaTecnica,
                NomeDaParcelaDeOrigem = ordem.Origem,
                PesoDaCaixa = g.First().PesoDaFichaTecnica,
                NumeroDeCaixas = g.Sum(p => p.Caixas),
                Volume = g.Sum(p => p.Volume)
            }).ToList();
            return new NotaDeRemessaDeUvaDTO
            {
                IdExpedicao = idExpedicao,
                DataDeEmissao = expedicao.DataDeEmissao,
                Empresa = Cadastros.Empresas.FirstOrDefault(e => e.Id == packingHouse?.IdEmpresa),
                NomeDoCliente = Cadastros.ClientesFornecedores.FirstOrDefault(c => c.Id == ordem.IdCliente)?.Nome ?? ordem.NomeDoCliente,
                NomeDoArmazemDeDestino = expedicao.NomeDoArmazemDeDestino,
                EnderecoDoArmazemDeDestino = Cadastros.LocaisDeArmazenagem.FirstOrDefault(l => l.Id == expedicao.IdArmazemDeDestino)?.Endereco,
                Itens = itens,
                Sumario = new NotaDeRemessaDeUvaDTO.SumarioDTO { NumeroDeCaixas = itens.Sum(i => i.NumeroDeCaixas), Volume = itens.Sum(i => i.Volume) }
            };
        }

        public void SalvaConfirmacoes(List<ConfirmacaoDeEntregaPackingDTO> lista)
        {
            foreach (var confirmacao in lista)
            {
                var pallet = Pallet(confirmacao.IdPalletDaProducao) ?? throw new Exception($"Pallet {confirmacao.IdPalletDaProducao} não encontrado!");
                if (pallet.DataDaExpedicao == null)
                {
                    throw new Exception($"O pallet {pallet.NumeroDoPallet} ainda não foi expedido!");
                }
                confirmacao.IdOrdemDeProducao = pallet.IdOrdemDeProducao;
                confirmacao.NumeroPalletDaProducao = pallet.NumeroDoPallet;
            }
            foreach (var confirmacao in lista)
            {
                confirmacao.Id = novoId();
                confirmacoes.Add(confirmacao);
            }
        }

        public List<ConfirmacaoDeEntregaPackingDTO> Confirmacoes(int idOrdem)
        {
            return confirmacoes.Where(c => c.IdOrdemDeProducao == idOrdem).OrderBy(c => c.DataEHora).ToList();
        }

        /// <summary>
        /// Saves an outgoing invoice; a new one gets the next number of its company and series.
        /// </summary>
        public IdentificadorDTO SalvaNotaFiscal(NotaFiscalDeSaidaDTO nota)
        {
            var gravada = notas.FirstOrDefault(n => n.Id == nota.Id);
            if (nota.Id != 0 && gravada == null)
            {
                throw new Exception($"Nota fiscal {nota.Id} não encontrada!");
            }
            nota.Id = gravada?.Id ?? novoId();
            nota.NumeroNotaFiscal = gravada?.NumeroNotaFiscal ?? (notas.Where(n => n.IdEmpresa == nota.IdEmpresa && n.SerieNotaFiscal == nota.SerieNotaFiscal)
                .Select(n => int.Parse(n.NumeroNotaFiscal)).DefaultIfEmpty().Max() + 1).ToString();
            notas.Remove(gravada);
            notas.Add(nota);
            return new IdentificadorDTO { Id = nota.Id, Dados = nota.NumeroNotaFiscal };
        }

        /// <summary>
        /// Links the order's outgoing invoices to it, and each confirmed pallet to its remittance invoice.
        /// </summary>
        public O SalvaNota(O ordem)
        {
            ordemGravada(ordem.Id);
            var notasDaOrdem = ordem.NotasFiscaisDeSaida ?? new List<O.NotaFiscalDeSaidaDTO>();
            var comRemessa = (ordem.PalletsConfirmados ?? new List<O.PalletDaProducaoDTO>()).Where(p => p.NotaFiscalDeRemessa != null).ToList();
            foreach (var id in notasDaOrdem.Select(n => n.IdNotaFiscalDeSaida).Concat(comRemessa.Select(p => p.NotaFiscalDeRemessa.Id)))
            {
                if (!notas.Any(n => n.Id == id))
                {
                    throw new Exception($"Nota fiscal {id} não encontrada!");
                }
            }
            foreach (var pallet in comRemessa)
            {
                if (Pallet(pallet.Id)?.IdOrdemDeProducao != ordem.Id)
                {
                    throw new Exception($"O pallet {pallet.NumeroDoPallet} não pertence à ordem {ordem.Id}!");
                }
                if (remessas.TryGetValue(pallet.Id, out var remessa) && remessa.Id != pallet.NotaFiscalDeRemessa.Id)
                {
                    throw new Exception($"O pallet {pallet.NumeroDoPallet} já está associado à nota fiscal de remessa {remessa.Numero}!");
                }
            }
            foreach (var nota in notasDaOrdem.Where(n => !notasDasOrdens.Any(x => x.IdOrdem == ordem.Id && x.Nota.IdNotaFiscalDeSaida == n.IdNotaFiscalDeSaida)))
            {
                notasDasOrdens.Add((ordem.Id, nota));
            }
            comRemessa.ForEach(p => remessas[p.Id] = p.NotaFiscalDeRemessa);
            return Ordem(ordem.Id);
        }

        public List<LavouraDoCadastro> LavourasAColher(int idCultura)
        {
            return Cadastros.Lavouras.Where(l => l.IdCultura == idCultura).ToList();
        }

        // HELPERS

        private int novoId()
        {
            return ++ultimoId;
        }

        private O ordemGravada(int id)
        {
            return ordens.FirstOrDefault(o => o.Id == id) ?? throw new Exception($"Ordem de produção {id} não encontrada!");
        }

        private static T copia<T>(object origem)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(origem));
        }

        private static bool igual(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<(Caixa Caixa, PalletDaProducaoPackingDTO Pallet)> caixas(IEnumerable<PalletDaProducaoPackingDTO> lista)
        {
            return lista.SelectMany(p => p.CaixasDetalhadas.Select(c => (c, p)));
        }

        private string nomeDaEmbaladeira(Caixa caixa)
        {
            return Embaladeira(caixa.IdEmbaladeira)?.Nome ?? caixa.NomeDaEmbaladeira;
        }

        private O.FichaTecnicaDTO fichaDaOrdem(int? id)
        {
            return copia<O.FichaTecnicaDTO>(fichas.FirstOrDefault(f => f.Id == id)) ?? new O.FichaTecnicaDTO { Itens = new List<O.ItemDTO>() };
        }

        private O.PalletDaProducaoDTO palletDaOrdem(PalletDaProducaoPackingDTO pallet)
        {
            var palletDaOrdem = copia<O.PalletDaProducaoDTO>(pallet);
            palletDaOrdem.IsProblemaNaConfirmacao = confirmacoes.LastOrDefault(c => c.IdPalletDaProducao == pallet.Id)?.IsProblema ?? false;
            palletDaOrdem.NotaFiscalDeRemessa = remessas.GetValueOrDefault(pallet.Id);
            return palletDaOrdem;
        }

        private FichaTecnicaPackingDTO.ItemDeEstoqueDTO itemDaFicha(int id)
        {
            var item = Cadastros.ItensDeEstoque.FirstOrDefault(i => i.Id == id) ?? throw new Exception($"Item de estoque {id} não encontrado!");
            return new FichaTecnicaPackingDTO.ItemDeEstoqueDTO
            {
                Id = item.Id,
                Nome = item.Nome,
                UnidadeDeMedida = new FichaTecnicaPackingDTO.UnidadeDeMedidaDTO { Id = item.IdUnidade, Abreviatura = item.Unidade?.Abreviatura }
            };
        }

        // Packaging an order used: the boxes on its pallets times each item's quantity in the pallet's sheet.
        private decimal consumo(O ordem, int idItem)
        {
            return pallets.Where(p => p.IdOrdemDeProducao == ordem.Id)
                .Sum(p => p.Caixas * (Ficha(p.IdFichaTecnica)?.Itens.Where(i => i.IdItemDeEstoque == idItem).Sum(i => i.Quantidade) ?? 0));
        }

        /// <summary>
        /// One row per packaging item of the order's sheets. The previous balance is the seeded stock
        /// at the order's packaging storage place less what earlier orders there used.
        /// </summary>
        private List<O.MovimentoDeEmbalagemDTO> movimentos(O ordem)
        {
            return FichasDaOrdem(ordem.Id).SelectMany(f => f.Itens).GroupBy(i => i.IdItemDeEstoque).Select(g => new O.MovimentoDeEmbalagemDTO
            {
                IdEmbalagem = g.Key,
                NomeDaEmbalagem = g.First().ItemDeEstoque.Nome,
                AbreviaturaDaUnidadeDeMedida = g.First().ItemDeEstoque.UnidadeDeMedida.Abreviatura,
                SaldoAnterior = Estoques.Where(e => e.IdItemDeEstoque == g.Key && e.IdLocalDeArmazenagem == ordem.IdLocalDeArmazenagemEmbalagens).Sum(e => e.Quantidade)
                    - ordens.Where(o => o.Id < ordem.Id && o.IdLocalDeArmazenagemEmbalagens == ordem.IdLocalDeArmazenagemEmbalagens).Sum(o => consumo(o, g.Key)),
                QuantidadeEntrada = 0,
                QuantidadeSaida = consumo(ordem, g.Key)
            }).ToList();
        }
    }
}
