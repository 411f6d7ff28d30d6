namespace UpdateFragenCatalog
{
    public partial class App : System.Windows.Application
    {
    }
}
