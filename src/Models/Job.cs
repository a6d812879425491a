/*
 * Job fields are settable only inside the assembly; UIManager counts Enabled "TRUE" as enabled.
 */
namespace Controlador.Models
{
    public class Job
    {
        public string Name { get; internal set; }
        public string Enabled { get;internal set; }
        public string Status { get; internal set; }
    }
}
