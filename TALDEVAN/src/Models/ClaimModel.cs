/*
 * Claims stored as type/value pairs, with a list wrapper that checks membership by value and turns
 * disable claims into a bar code flag mask.
 */
using System.Collections.Generic;
using System.Linq;

namespace TALDEVAN.Models
{
    public class ClaimModel
    {
        public string ClaimId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    }

    public class ClaimListModel : List<ClaimModel>
    {
        public ClaimListModel()
        {
            // empty constructor
        }

        public ClaimListModel(IEnumerable<ClaimModel> enumeration) : base(enumeration)
        {
            // enumeration constructor
        }

        /// <summary>
        /// Exact, case-sensitive match on ClaimValue only; ClaimType is ignored.
        /// </summary>
        public bool HasClaim(string claimValue)
        {
            return this.Any(c => c.ClaimValue == claimValue);
        }

        /// <summary>
        /// Starts with all four types and clears one flag for each disable claim present. An empty
        /// list returns all four, duplicate claims change nothing, and a QR disable claim alone
        /// leaves Code128, Code39 and Datamatrix.
        /// </summary>
        public BarCodeType GetAuthorizedBarCodeTypes()
        {
            BarCodeType authorized = BarCodeType.Code128 | BarCodeType.QR | BarCodeType.Code39 | BarCodeType.Datamatrix;

            if (this.HasClaim("App_GUI_Barcode_Code128_Disable")) authorized = authorized & ~BarCodeType.Code128;
            if (this.HasClaim("App_GUI_Barcode_Code39_Disable")) authorized = authorized & ~BarCodeType.Code39;
            if (this.HasClaim("App_GUI_Barcode_Datamatrix_Disable")) authorized = authorized & ~BarCodeType.Datamatrix;
            if (this.HasClaim("App_GUI_Barcode_QR_Disable")) authorized = authorized & ~BarCodeType.QR;

            return authorized;
        }
    }
}
