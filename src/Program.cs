namespace MirrorMatch
{
    /// <summary>
    /// Process entry point; disposing the game releases its graphics resources on exit.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (MirrorMatch game = new MirrorMatch())
                game.Run();
        }
    }
}
