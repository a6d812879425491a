namespace Controlador.UI
{
    partial class frmPrincipal
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tbStatus = new System.Windows.Forms.TextBox();
            this.lvObjetos = new System.Windows.Forms.ListView();
            this.chSchema = new System.Windows.Forms.ColumnHeader();
            this.chTriggers = new System.Windows.Forms.ColumnHeader();
            this.chJobs = new System.Windows.Forms.ColumnHeader();
            this.lvServicos = new System.Windows.Forms.ListView();
            this.chServico = new System.Windows.Forms.ColumnHeader();
            this.chStatus = new System.Windows.Forms.ColumnHeader();
            this.btnIniciar = new System.Windows.Forms.Button();
            this.btnParar = new System.Windows.Forms.Button();
            this.btnRecarregar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvObjetos
            // 
            this.lvObjetos.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chSchema, this.chTriggers, this.chJobs });
            this.lvObjetos.FullRowSelect = true;
            this.lvObjetos.Location = new System.Drawing.Point(12, 12);
            this.lvObjetos.Name = "lvObjetos";
            this.lvObjetos.Size = new System.Drawing.Size(360, 260);
            this.lvObjetos.View = System.Windows.Forms.View.Details;
            this.chSchema.Text = "Schema";
            this.chSchema.Width = 200;
            this.chTriggers.Text = "Triggers";
            this.chTriggers.Width = 70;
            this.chJobs.Text = "Jobs";
            this.chJobs.Width = 70;
            // 
            // lvServicos
            // 
            this.lvServicos.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chServico, this.chStatus });
            this.lvServicos.FullRowSelect = true;
            this.lvServicos.Location = new System.Drawing.Point(384, 12);
            this.lvServicos.Name = "lvServicos";
            this.lvServicos.Size = new System.Drawing.Size(300, 260);
            this.lvServicos.View = System.Windows.Forms.View.Details;
            this.chServico.Text = "Serviço";
            this.chServico.Width = 200;
            this.chStatus.Text = "Status";
            this.chStatus.Width = 80;
            // 
            // btnIniciar, btnParar, btnRecarregar
            // 
            this.btnIniciar.Location = new System.Drawing.Point(12, 284);
            this.btnIniciar.Name = "btnIniciar";
            this.btnIniciar.Size = new System.Drawing.Size(100, 28);
            this.btnIniciar.Text = "Iniciar";
            this.btnIniciar.Click += new System.EventHandler(this.btnIniciar_Click);
            this.btnParar.Location = new System.Drawing.Point(118, 284);
            this.btnParar.Name = "btnParar";
            this.btnParar.Size = new System.Drawing.Size(100, 28);
            this.btnParar.Text = "Parar";
            this.btnParar.Click += new System.EventHandler(this.btnParar_Click);
            this.btnRecarregar.Location = new System.Drawing.Point(224, 284);
            this.btnRecarregar.Name = "btnRecarregar";
            this.btnRecarregar.Size = new System.Drawing.Size(100, 28);
            this.btnRecarregar.Text = "Recarregar";
            this.btnRecarregar.Click += new System.EventHandler(this.btnRecarregar_Click);
            // 
            // tbStatus
            // 
            this.tbStatus.Location = new System.Drawing.Point(12, 324);
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.ReadOnly = true;
            this.tbStatus.Size = new System.Drawing.Size(672, 20);
            // 
            // frmPrincipal
            // 
            this.ClientSize = new System.Drawing.Size(696, 356);
            this.Controls.Add(this.lvObjetos);
            this.Controls.Add(this.lvServicos);
            this.Controls.Add(this.btnIniciar);
            this.Controls.Add(this.btnParar);
            this.Controls.Add(this.btnRecarregar);
            this.Controls.Add(this.tbStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Controlador";
            this.Load += new System.EventHandler(this.frmPrincipal_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.TextBox tbStatus;
        internal System.Windows.Forms.ListView lvObjetos;
        internal System.Windows.Forms.ListView lvServicos;
        private System.Windows.Forms.ColumnHeader chSchema;
        private System.Windows.Forms.ColumnHeader chTriggers;
        private System.Windows.Forms.ColumnHeader chJobs;
        private System.Windows.Forms.ColumnHeader chServico;
        private System.Windows.Forms.ColumnHeader chStatus;
        private System.Windows.Forms.Button btnIniciar;
        private System.Windows.Forms.Button btnParar;
        private System.Windows.Forms.Button btnRecarregar;
    }
}
