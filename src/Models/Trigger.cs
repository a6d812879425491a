/*
 * Trigger fields are settable only inside the assembly; UIManager treats Status "ENABLED" as
 * active.
 */
namespace Controlador.Models
{
    public class Trigger
    {
        public string Name { get; internal set; }
        public string Status { get;internal set; }
        public string Status_Object { get; internal set; }
    }
}
