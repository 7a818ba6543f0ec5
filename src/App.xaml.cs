using System.Windows;

namespace Triangle
{
    public partial class App : Application
    {
    }
}
