using System.Windows;

namespace WpfSimpleLifeSimulation
{
    public partial class App : Application
    {
    }
}
