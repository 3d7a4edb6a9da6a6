/*
 * Holds string keys for additional reference kinds, exposed as constants.
 */
namespace TALDEVAN
{
	public class AdditionalReferenceStrings
	{
		public const string LicensePlate = "LicensePlate";
		public const string Mrn = "Mrn";
		public const string CustomsRelease = "CustomsRelease";
	}
}
