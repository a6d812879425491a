/*
 * Pairs a service name with a status string, both freely settable.
 */
namespace Controlador.Models
{
    public class Servico
    {
        public string Nome { get; set; }

        public string status { get; set; }
    }
}
