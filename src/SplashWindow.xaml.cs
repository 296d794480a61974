/*
 * Code-behind for a splash window that builds its XAML content when constructed and, once loaded,
 * shows the "splash" resource in its image control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Management;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Web;
using System.Windows.Media.Animation;
using System.Web.Script.Serialization;
using System.Windows.Media;

namespace ControlPro
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws when no resource with this key is found along the lookup chain.
            splashimage.Source = (ImageSource)this.FindResource("splash");
            // Fill stretches the image to the control's full size without keeping its aspect
            // ratio.
            splashimage.Stretch = Stretch.Fill;
        }
    }
}
