/*
 * Holds settable connection values: user, password, host, port, service name and a tipo string.
 */
namespace Controlador.Models
{
    public class DadosConfig
    {
        public string user { get; set; }
        public string password { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string service_name { get; set; }
        public string tipo { get; set; }
    }
}
