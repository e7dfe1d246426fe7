/*
 * Subclasses the WPF Application class and adds no behavior of its own.
 */
namespace DiagramDesigner
{
    public class Application : System.Windows.Application
    {
        public Application()
        {
        }
    }
}
