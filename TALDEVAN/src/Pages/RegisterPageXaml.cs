/*
 * Declares a page typed to RegisterViewModel through BaseContentPage; its empty constructor adds
 * nothing.
 */
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Authentication;

namespace TALDEVAN.Pages {
    public class RegisterPageXaml : BaseContentPage<RegisterViewModel> {
        public RegisterPageXaml() {
        }
    }
}
