/*
 * Id and description of a payment method, referenced by Booking.PaymentMethodId; it has no JSON
 * attributes, so the keys must match the property names.
 */
namespace TALDEVAN.Logic.Models
{
    public class PaymentMethod
    {
        public int PaymentMethodId { get; set; }
        public string Description { get; set; }
    }
}
