/*
 * Singleton manager that holds only the most recent scan-code result for other code to read or
 * replace.
 */
using Newtonsoft.Json;
using TALDEVAN.Framework;
using TALDEVAN.Models;
using TALDEVAN.ViewModels;
using static TALDEVAN.Models.EventModel;
namespace TALDEVAN.Managers
{
    public class ValidateEventManager : SingletonBase<ValidateEventManager>, ISingletonManageable
    {
        public IScanCodeResult LastResult { get; set; }

    }
}
