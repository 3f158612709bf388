using System.Windows;

namespace ZaldeVel
{
    public partial class App : Application
    {
    }
}
