/*
 * Holds a single settable Purpose string.
 */
using Shared.Model;
using System.ComponentModel.DataAnnotations;

namespace MinoVex.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
}
