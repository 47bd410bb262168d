using System;

namespace RalsaFen.Cli
{
    /// <summary>Console colours the commands switch between: yellow for headers, white for rows.</summary>
    public enum Colours
    {
        Yellow,
        White
    }

    public static class Util
    {
        /// <summary>
        /// Tells the user that a command failed without a reply of the service to show.
        /// </summary>
        public static void Oops()
        {
            ChangeColor(Colours.Yellow);
            Console.WriteLine("Oops! Something went wrong. Please check your request and try again.");
            ChangeColor(Colours.White);
        }

        public static void ChangeColor(Colours colour)
        {
            Console.ForegroundColor = colour == Colours.Yellow ? ConsoleColor.Yellow : ConsoleColor.White;
        }
    }
}
