using System;

namespace RalsaFen.Cli
{
    /// <summary>Console colours the commands switch between: y for headers, w for rows.</summary>
    public enum Colours
    {
        y,
        w
    }

    public static class Util
    {
        /// <summary>
        /// Tells the user that a command failed without a reply of the service to show.
        /// </summary>
        public static void Oops()
        {
            ChangeColor(Colours.y);
            Console.WriteLine("Oops! Something went wrong. Please check your request and try again.");
            ChangeColor(Colours.w);
        }

        public static void ChangeColor(Colours colour)
        {
            Console.ForegroundColor = colour == Colours.y ? ConsoleColor.Yellow : ConsoleColor.White;
        }
    }
}
