using Controlador.Managers;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Controlador.UI
{
    public partial class frmPrincipal : Form
    {
        private readonly ControladorManager controlador;

        public frmPrincipal()
        {
            InitializeComponent();
            controlador = new ControladorManager(new UIManager(this));
        }

        private async void frmPrincipal_Load(object sender, EventArgs e)
        {
            await Executar(null);
        }

        private async void btnIniciar_Click(object sender, EventArgs e)
        {
            await Executar(controlador.Iniciar);
        }

        private async void btnParar_Click(object sender, EventArgs e)
        {
            await Executar(controlador.Parar);
        }

        private async void btnRecarregar_Click(object sender, EventArgs e)
        {
            await Executar(null);
        }

        /// <summary>
        /// Runs the action, if any, then reloads both lists; Recarregar only appends, so they are
        /// emptied first. Any error is shown and the window stays usable.
        /// </summary>
        private async Task Executar(Func<Task> acao)
        {
            try
            {
                if (acao != null)
                    await acao();

                lvObjetos.Items.Clear();
                lvServicos.Items.Clear();
                await controlador.Recarregar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
