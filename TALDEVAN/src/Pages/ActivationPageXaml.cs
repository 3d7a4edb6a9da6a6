/*
 * Activation page tied to ActivationViewModel through its generic base page, with no behaviour of
 * its own.
 */
namespace TALDEVAN.Pages
{
    public class ActivationPageXaml : BaseContentPage<ActivationViewModel>
    {
        public ActivationPageXaml()
        {

        }
    }
}
