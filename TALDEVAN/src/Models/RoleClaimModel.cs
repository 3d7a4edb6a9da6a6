/*
 * Role claim records with a name, type and id, plus a list type that can check whether it holds a
 * claim with a given id.
 */
using System.Collections.Generic;
using System.Linq;

namespace TALDEVAN.Models
{
	public class RoleClaimResponseModel
	{

		public RoleClaimResponseModel()
		{
			
		}

		public string ClaimName { get; set; }

		public string ClaimType { get; set; }

		public string ClaimId { get; set; }
	}

	public class RoleClaimsListModel : List<RoleClaimResponseModel>
	{
		public RoleClaimsListModel()
			: base()
		{

		}

		public RoleClaimsListModel(IEnumerable<RoleClaimResponseModel> enumeration)
			: base(enumeration)
		{

		}

		/// <summary>
		/// Scans the whole list with string equality and returns false when the list is empty or no
		/// entry's ClaimId matches.
		/// </summary>
		public bool HasClaim(string claimId)
		{
			return this.Any(c => c.ClaimId == claimId);
		}
	}
}
