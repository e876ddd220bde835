/*
 * Holds one object in the Data dependency property; as a Freezable placed in resources, it can
 * carry a bound value to elements that cannot bind to it directly.
 */
using System.Windows;

namespace NorroVia.Utils
{
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable needs this factory to clone or freeze the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
                DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
