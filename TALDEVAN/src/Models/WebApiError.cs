namespace TALDEVAN.Models
{
    /*
{
    "error_description": "The user name or password is incorrect",
    "error": "invalid_grant"
}
     
     */
    public class WebApiError
    {
        /// <summary>
        /// Matches the error body shown above, such as error "invalid_grant" with its description.
        /// </summary>
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
