namespace Bihar
{
    /// Headless runs: what the command line asks of the start.
    public static class AutoCapture
    {
        /// The map to start on, from -map NAME; null when none is given.
        public static string StartMap()
        {
            var args = System.Environment.GetCommandLineArgs();
            int i = System.Array.IndexOf(args, "-map");
            return i >= 0 && i < args.Length - 1 ? args[i + 1] : null;
        }
    }
}
