namespace GunStrider
{
    /// <summary>
    /// The game's exception; it hides System.Exception in this namespace.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        /// <summary>
        /// Handles the error of a request sent without an error handler.
        /// </summary>
        public static void ProcessServerErrorGlobal(int errorNum)
        {
            GunNetworkHandler.HandleError(errorNum);
        }
    }
}
