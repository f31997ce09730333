/*
 * Writes console lines in a color picked by severity. ConsoleSeverity names four levels, and
 * IColoredConsole lets callers depend on the one WriteLine method. ColoredConsole maps each
 * severity other than Normal to a ConsoleColor and sets the console's foreground color only around
 * that single write. Normal output never touches the color.
 */
using System.Collections.Generic;

namespace driver_config_common.src.CommandLine
{
    public enum ConsoleSeverity { Normal, Success, Warning, Fail}

    public interface IColoredConsole
    {
        void WriteLine(string str, ConsoleSeverity consoleColor = ConsoleSeverity.Normal);
    }

    public class ColoredConsole : IColoredConsole
    {
        /// <summary>
        /// Covers all four ConsoleSeverity members, so the indexer in WriteLine cannot miss for a
        /// declared severity. A value cast from an undeclared integer would throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<ConsoleSeverity, System.ConsoleColor> map = new Dictionary<ConsoleSeverity, System.ConsoleColor>
        {
            { ConsoleSeverity.Normal, System.ConsoleColor.White },
            { ConsoleSeverity.Success, System.ConsoleColor.Green },
            { ConsoleSeverity.Fail, System.ConsoleColor.Red },
            { ConsoleSeverity.Warning, System.ConsoleColor.Yellow },
        };

        public void WriteLine(string str, ConsoleSeverity consoleColor = ConsoleSeverity.Normal)
        {
            // The color is changed only for non-Normal severities, so a Normal write uses whatever
            // foreground color is already set.
            if (consoleColor != ConsoleSeverity.Normal)
                System.Console.ForegroundColor = map[consoleColor];

            System.Console.WriteLine(str);

            // Afterwards the color is set to Gray, not to the color that was in effect before the
            // call.
            if (consoleColor != ConsoleSeverity.Normal)
                System.Console.ForegroundColor = System.ConsoleColor.Gray;
        }
    }

}
