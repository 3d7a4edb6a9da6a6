/*
 * XAML markup extension turning its Source string into an embedded-resource ImageSource, or null
 * when Source is unset.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALDEVAN.Resources
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            // Passing a null assembly leaves the choice of assembly to FromResource.
            return ImageSource.FromResource(Source, (System.Reflection.Assembly)null);
        }
    }
}
