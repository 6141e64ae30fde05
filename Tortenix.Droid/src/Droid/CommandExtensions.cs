using System.Windows.Input;

namespace Tortenix.Droid
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Runs the command without a parameter.
        /// </summary>
        public static void Execute(this ICommand command) => command.Execute(null);
    }
}
