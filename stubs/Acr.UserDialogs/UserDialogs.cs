// Stand-in for Acr.UserDialogs: each dialog is written to standard output (title, message,
// buttons) and the user's answer is read as a line from standard input; end of input cancels.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Only Number exists here, while the library's InputType has further kinds of input.
    /// </summary>
    public enum InputType
    {
        Number
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    internal sealed class ConsoleUserDialogs : IUserDialogs, IDisposable
    {
        private static readonly object console = new object();

        // Prints the dialog and returns the line the user typed (null at end of input).
        private static string Ask(string title, string message, string buttons)
        {
            lock (console)
            {
                if (!string.IsNullOrEmpty(title))
                    Console.WriteLine("== " + title + " ==");
                Console.WriteLine(message);
                Console.Write(buttons + " > ");
                var line = Console.ReadLine();
                Console.WriteLine();
                return line;
            }
        }

        /// <summary>
        /// The library's Alert returns at once with a handle that dismisses the dialog. This one
        /// waits for a line of input first, and disposing the returned object does nothing.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Ask(title, message, "[" + (okText ?? "OK") + ": Enter]");
            return this;
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            okText = okText ?? "OK";
            var line = Ask(title, message, "[" + okText + ": y] [" + (cancelText ?? "Cancel") + ": n]")?.Trim();
            return Task.FromResult(line != null && (line.Equals("y", StringComparison.OrdinalIgnoreCase)
                || line.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || (okText.Length > 0 && line.Equals(okText, StringComparison.OrdinalIgnoreCase))));
        }

        public Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType)
        {
            var line = Ask(title, message + " (" + placeholder + ", " + inputType + ")", "[" + okText + ": text] [" + cancelText + ": end of input]");
            return Task.FromResult(new PromptResult(line != null, line));
        }

        public void ShowLoading(string title = null)
        {
            Console.WriteLine("... " + title);
        }

        public void HideLoading()
        {
            Console.WriteLine("... done");
        }

        public void Dispose()
        {
        }
    }
}
