using System;
using System.Linq;
using DataTransfer.DTO;
using Facilities.Caches;

namespace GRBase.BusinessRules
{
    /// <summary>
    /// The outgoing invoice's rules, run in order on the note: its operation's tax setup, IBS/CBS,
    /// withholdings, the amount to receive, the installments and the accounting.
    /// </summary>
    public static class NotaFiscalDeSaidaBR
    {
        /// <summary>Takes the tax setup (rates and withholdings) from the note's nature of operation as registered.</summary>
        public static void CarregaParametrizacaoTributaria(NotaFiscalDeSaidaDTO nota)
        {
            nota.NaturezaDeOperacao = CacheLocal.NaturezasDeOperacoes.FirstOrDefault(n => n.Id == nota.IdNaturezaDeOperacao) ?? nota.NaturezaDeOperacao;
        }

        /// <summary>The products' total, and IBS and CBS on it at the operation's rates.</summary>
        public static void CalculaIbsCbs(NotaFiscalDeSaidaDTO nota)
        {
            nota.ValorTotalDosProdutos = nota.Itens.Sum(i => i.ValorTotal);
            nota.ValorIbs = percentual(nota.ValorTotalDosProdutos, nota.NaturezaDeOperacao.AliquotaIbs);
            nota.ValorCbs = percentual(nota.ValorTotalDosProdutos, nota.NaturezaDeOperacao.AliquotaCbs);
        }

        /// <summary>One withholding per rate the operation withholds.</summary>
        public static void GeraRetencoes(NotaFiscalDeSaidaDTO nota)
        {
            nota.Retencoes = nota.NaturezaDeOperacao.Retencoes
                .Select(r => new NotaFiscalDeSaidaDTO.RetencaoDTO { Descricao = r.Descricao, Aliquota = r.Aliquota })
                .ToList();
        }

        public static void CalculaRetencoes(NotaFiscalDeSaidaDTO nota)
        {
            foreach (var retencao in nota.Retencoes)
            {
                retencao.Valor = percentual(nota.ValorTotalDosProdutos, retencao.Aliquota);
            }
        }

        /// <summary>The withholdings as printed on the invoice, e.g. "FUNRURAL 1,5%: R$ 15,00".</summary>
        public static void GeraTextoRetencoes(NotaFiscalDeSaidaDTO nota)
        {
            nota.TextoDasRetencoes = string.Join("; ", nota.Retencoes.Select(r => $"{r.Descricao} {r.Aliquota:0.##}%: R$ {r.Valor:N2}"));
        }

        public static void CalculaValorTotalParaRecebimento(NotaFiscalDeSaidaDTO nota)
        {
            nota.ValorTotalParaRecebimento = nota.ValorTotalDosProdutos - nota.Retencoes.Sum(r => r.Valor);
        }

        /// <summary>
        /// Splits the amount to receive evenly over the installments, the rounding going to the last;
        /// with none yet, one due on the issue date.
        /// </summary>
        public static void RecalculaDuplicatas(NotaFiscalDeSaidaDTO nota)
        {
            if (!nota.Duplicatas.Any())
            {
                if (nota.ValorTotalParaRecebimento == 0) return;
                nota.Duplicatas.Add(new NotaFiscalDeSaidaDTO.DuplicataDTO { Numero = "1", DataDeVencimento = nota.DataDeEmissao });
            }
            var parcela = Math.Round(nota.ValorTotalParaRecebimento / nota.Duplicatas.Count, 2);
            foreach (var duplicata in nota.Duplicatas)
            {
                duplicata.Valor = parcela;
            }
            nota.Duplicatas.Last().Valor = nota.ValorTotalParaRecebimento - parcela * (nota.Duplicatas.Count - 1);
        }

        /// <summary>Each item is booked to its stock item's account.</summary>
        public static void AplicaRegraDeContabilizacao(NotaFiscalDeSaidaDTO nota)
        {
            foreach (var item in nota.Itens)
            {
                item.IdContaContabil = item.ItemDeEstoque?.IdContaDeEstoque;
            }
        }

        private static decimal percentual(decimal valor, decimal aliquota)
        {
            return Math.Round(valor * aliquota / 100, 2);
        }
    }

    public static class ItemDeNotaFiscalDeSaidaBR
    {
        /// <summary>The item's total: quantity times unit price.</summary>
        public static void Calcula(NotaFiscalDeSaidaDTO.ItemDTO item)
        {
            item.ValorTotal = Math.Round(item.Quantidade * item.ValorUnitario, 2);
        }
    }
}
