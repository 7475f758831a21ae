using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DataTransfer.DTO;
using GRBase;
using MiteZo.UserControls;
using WebserviceClients.Rest;

namespace MiteZo.Start
{
    /// <summary>
    /// One tab per screen, each created as the shell creates it: with the main window's handle
    /// where its constructor asks for one.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var janela = new WindowInteropHelper(this).EnsureHandle();

            adiciona("Ordens de produção", new OrdensDeProducaoPackingUserControl(janela));
            adiciona("Fichas técnicas", new FichasTecnicasPackingUserControl(janela));
            adiciona("Cadastro de fichas técnicas", new CadastroDeFichasTecnicasUserControl(janela));
            adiciona("Ficha técnica da ordem", new FichaTecnicaDaOrdemUserControl());
            adiciona("Embaladeiras", new EmbaladeirasUserControl(janela));
            adiciona("Estoque de embalagens", estoqueDeEmbalagens());
            adiciona("Ranking das embaladeiras", new RankingDasEmbaladeirasUserControl());
            adiciona("Expedição", new ExpedicaoUserControl());
            adiciona("Confirmação de entrega", new ConfirmacaoDeEntregaUserControl());
            adiciona("Emissão de notas", new EmissaoDeNotaPackingUserControl());
        }

        // The shell hands this screen the packers list.
        private static EstoqueDeEmbalagensUserControl estoqueDeEmbalagens()
        {
            var tela = new EstoqueDeEmbalagensUserControl();
            try
            {
                tela.ViewModel.Embaladeiras = RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras");
            }
            catch (Exception e)
            {
                new ViewServices().ShowError(e);
            }
            return tela;
        }

        private void adiciona(string titulo, UIElement tela)
        {
            abas.Items.Add(new TabItem { Header = titulo, Content = tela });
        }
    }
}
