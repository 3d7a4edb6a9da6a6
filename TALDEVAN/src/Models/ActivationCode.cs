/*
 * Holds one activation code string for serialization.
 */
namespace TALDEVAN.Models
{
    public class ActivationCode
    {
        public string code { get; set; }
    }
}
