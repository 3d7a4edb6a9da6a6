/*
 * Holds the stored trucking settings: whether trucking is on, the selected plate and the list of
 * known plates.
 */
using System.Collections.Generic;

namespace TALDEVAN.Models.Settings
{
    public class TruckingModel
    {
        public bool IsTrucking { get; set; }
        public string SelectedPlateNumber { get; set; }
        public List<string> LicensePlateNumbers { get; set; } = new List<string>();

        public TruckingModel()
        {

        }

        /// <summary>
        /// Copies the given plates into a new list, so later changes to the source do not affect
        /// it.
        /// </summary>
        public TruckingModel(IEnumerable<string> licensePlateNumbers)
        {
            LicensePlateNumbers = new List<string>(licensePlateNumbers);
        }
    }
}
