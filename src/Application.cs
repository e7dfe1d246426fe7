namespace DiagramDesigner
{
    public class Application
    {
        /// <summary>
        /// Constructor performs no setup.
        /// </summary>
        public Application()
        {
        }
    }
}
