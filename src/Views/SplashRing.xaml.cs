/*
 * Window that App shows on its own thread during startup and closes once the shell is up.
 */
using System.Windows;

namespace CalibrationUtilityTool.Views
{
    /// <summary>
    /// Логика взаимодействия для SplashRing.xaml
    /// </summary>
    public partial class SplashRing : Window
    {
        public SplashRing()
        {
            InitializeComponent();
        }
    } 
}
