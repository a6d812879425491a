/*
 * Appends a line with a date and time to a log file for each day in the LOGS directory. The
 * directory is created first if it is missing.
 */
using System;
using System.IO;
using System.Text;

namespace Controlador.Infra
{
    public static class LogHelper
    {
        public static void GravaLog(string sMens)
        {
            string sExecute = DateTime.Now.ToString("yyyy-MM-dd");
            if (!System.IO.Directory.Exists(Arquivos.DiretorioLogErro))
            {
                Arquivos.CriarDiretorios();
            }

            // The file is named yyyy-MM-dd_CONTROLADOR.log, and Append creates it on the day's
            // first write. FileShare.None makes another open of the same file fail while this
            // stream holds it.
            using (FileStream fs = new FileStream(Arquivos.DiretorioLogErro + @"\" + sExecute + "_CONTROLADOR.log", FileMode.Append, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter gravar = new StreamWriter(fs, Encoding.Default))
                {
                    gravar.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + " " + sMens);
                }
            }
        }
    }
}
