namespace TALDEVAN.i18n
{
    /// <summary>
    /// The app's strings under their other name: every member, Culture included, is ESPResource's.
    /// </summary>
    public class TALDEVANResource : ESPResource
    {
    }
}
