/*
 * Builds a remittance-note PDF from a hand-made DTO and checks that the text Pdf.Texto extracts
 * from it holds the client, the destination warehouse and its address, an item, an origin parcel
 * and the summary totals. It joins no test collection and calls no API.
 */
using System;
using System.Collections.Generic;
using DataTransfer.DTO;
using MiteZo.Builders;
using Xunit;

namespace MiteZo.Tests
{
    public class NotaDeRemessaTests
    {
        [Fact]
        public void PdfDaNotaDeRemessaTrazClienteDestinoItensETotais()
        {
            // Summary figures agree with the items: 120 + 30 = 150 boxes and 540 + 270 = 810 in
            // volume, each item's volume being boxes times box weight (120 × 4.5, 30 × 9).
            var nota = new NotaDeRemessaDeUvaDTO
            {
                IdExpedicao = 17,
                DataDeEmissao = new DateTime(2026, 12, 1),
                Empresa = new EmpresaDTO { RazaoSocial = "Fazenda Sol Nascente", NumeroGGN = "4049929000001" },
                NomeDoCliente = "Frutas do Norte",
                NomeDoArmazemDeDestino = "Armazem Central",
                EnderecoDoArmazemDeDestino = "Rodovia BR 428 km 12",
                Itens = new List<NotaDeRemessaDeUvaDTO.ItemDTO>
                {
                    new NotaDeRemessaDeUvaDTO.ItemDTO { DescricaoDoProduto = "Uva Vitoria 4,5 kg", NomeDaParcelaDeOrigem = "Parcela 7", PesoDaCaixa = 4.5m, NumeroDeCaixas = 120, Volume = 540 },
                    new NotaDeRemessaDeUvaDTO.ItemDTO { DescricaoDoProduto = "Uva Arra 15 9 kg", NomeDaParcelaDeOrigem = "Parcela 9", PesoDaCaixa = 9m, NumeroDeCaixas = 30, Volume = 270 }
                },
                Sumario = new NotaDeRemessaDeUvaDTO.SumarioDTO { NumeroDeCaixas = 150, Volume = 810 }
            };

            var texto = Pdf.Texto(NotaDeRemessaDeUvaPdfBuilder.GeraPdf(nota));

            Assert.Contains("Frutas do Norte", texto);
            Assert.Contains("Armazem Central", texto);
            Assert.Contains("Rodovia BR 428 km 12", texto);
            Assert.Contains("Uva Vitoria 4,5 kg", texto);
            Assert.Contains("Parcela 9", texto);
            // Neither 150 nor 810 appears in any single item, so finding them shows the totals
            // were printed.
            Assert.Contains("150", texto);
            Assert.Contains("810", texto);
        }
    }
}
