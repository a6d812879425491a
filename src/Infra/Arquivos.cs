/*
 * Finds the config file and the LOGS directory next to the running executable, and loads the JSON
 * config. The user and password are decrypted through CriptografiaService, while host, port, tipo
 * and service_name are copied as stored. A read failure is logged through LogHelper and then
 * rethrown.
 */
using Controlador.Models;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Forms;

namespace Controlador.Infra
{
    public static class Arquivos
    {
        public static string ArquivoConfig { 
            get 
            { 
                return Path.GetDirectoryName(Application.ExecutablePath) + @"\Config.json"; 
            } 
        }

        public static string DiretorioLogErro
        {
            get
            {
                return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\LOGS";
            }
        }

        public static DadosConfig ObterDadosConfig()
        {
            try
            {
                var Criptografia = new CriptografiaService();
                // The stored user and password must be Base64 text, because
                // ObterStringDesencriptada decodes Base64 before decrypting.
                var DadosArquivo = JsonConvert.DeserializeObject<DadosConfig>(File.ReadAllText(ArquivoConfig));
                
                var Dados = new DadosConfig
                {
                    user = Criptografia.ObterStringDesencriptada(DadosArquivo.user),
                    password = Criptografia.ObterStringDesencriptada(DadosArquivo.password),
                    host = DadosArquivo.host,
                    port = DadosArquivo.port,
                    tipo = DadosArquivo.tipo,
                    service_name = DadosArquivo.service_name,
                };
                return Dados;
            }
            catch (IOException e)
            {
                // Only an IOException gets this log line. Other errors, such as malformed JSON or
                // bad Base64, pass up without it.
                LogHelper.GravaLog("Não foi possível obter os dados do arquivo de configuração");
                throw e;
            }
        }

        public static void CriarDiretorios()
        {
            if (!Directory.Exists(DiretorioLogErro))
            {
                Directory.CreateDirectory(DiretorioLogErro);
            }
        }
    }
}
