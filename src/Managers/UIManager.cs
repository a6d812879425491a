/*
 * Lets background work update the main form: it keeps the form's status box and two list views,
 * and its public methods may be called from any thread. Each public method checks InvokeRequired
 * and, when called off the UI thread, reruns the matching private method on that thread through
 * Control.Invoke.
 */
using Controlador.Models;
using Controlador.UI;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Controlador.Managers
{
    public class UIManager
    {
        private readonly TextBox _Status;
        private readonly ListView _ListaObjetos;
        private readonly ListView _ListaServicos;

        public UIManager(frmPrincipal frm)
        {
            _Status = frm.tbStatus;
            _ListaObjetos = frm.lvObjetos;
            _ListaServicos = frm.lvServicos;
        }

        public void DefinirStatus(string text)
        {
            if (_Status.InvokeRequired)
            {
                // Invoke blocks until the UI thread has set the text, so the calling task waits;
                // the return keeps the update from running a second time.
                _Status.Invoke(new Del_Status(Status), new object[] { text });
                return;
            }

            Status(text);
        }

        public void AdicionarSchema(Schema dados)
        {
            if (_ListaObjetos.InvokeRequired)
            {
                _ListaObjetos.Invoke(new Del_Grid_Schema(ListaSchema), new object[] { dados });
                return;
            }

            ListaSchema(dados);
        }

        public void AdicionarServico(ServiceController dados)
        {
            if (_ListaObjetos.InvokeRequired)
            {
                _ListaObjetos.Invoke(new Del_Grid_Servico(ListaServico), new object[] { dados });
                return;
            }

            ListaServico(dados);
        }

        private void Status(string text)
        {
            _Status.Text = text;
        }

        /// <summary>
        /// Each schema becomes one row: the owner, then enabled/total triggers, then enabled/total
        /// jobs. For example, three triggers with two whose Status is "ENABLED" give "2/3". The
        /// matches are exact and case-sensitive.
        /// </summary>
        private void ListaSchema(Schema dados)
        {
            var item = new ListViewItem();
            item.Text = dados.Owner;
            item.SubItems.Add(String.Format("{0}/{1}",
                dados.Triggers.Where(filtro => filtro.Status == "ENABLED").Count(), dados.Triggers.Count()));
            item.SubItems.Add(String.Format("{0}/{1}",
                dados.Jobs.Where(filtro => filtro.Enabled == "TRUE").Count(), dados.Jobs.Count()));

            _ListaObjetos.Items.Add(item);
        }
        private void ListaServico(ServiceController dados)
        {
            var item = new ListViewItem();
            item.Text = dados.ServiceName;
            // The status column shows the controller's status enum as text, such as Running or
            // Stopped.
            item.SubItems.Add(dados.Status.ToString());

            _ListaServicos.Items.Add(item);
        }

        /// <summary>
        /// These delegate types exist only to wrap the private methods for Control.Invoke.
        /// </summary>
        private delegate void Del_Grid_Schema(Schema dados);
        private delegate void Del_Grid_Servico(ServiceController dados);
        private delegate void Del_Status(string texto);
    }
}
