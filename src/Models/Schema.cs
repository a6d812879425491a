/*
 * Groups one owner's triggers and jobs; Recarregar fills one per user for display as counts.
 */
using System.Collections.Generic;

namespace Controlador.Models
{
    public class Schema
    {
        public string Owner { get; set; }
        public IEnumerable<Trigger> Triggers { get; set; }
        public IEnumerable<Job> Jobs { get; set; }
    }
}
