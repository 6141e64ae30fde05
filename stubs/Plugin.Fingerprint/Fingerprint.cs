// Stand-in for Plugin.Fingerprint: an available sensor; a touch is the user's answer on standard
// input (a line "y" authenticates; anything else or end of input fails).
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        /// <summary>
        /// Settable here and the result's only member; in Plugin.Fingerprint, Authenticated is
        /// read-only and follows from a Status, and the result also carries an ErrorMessage.
        /// </summary>
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new ConsoleFingerprint();
    }

    internal sealed class ConsoleFingerprint : IFingerprint
    {
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(true);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            Console.WriteLine("== " + authRequestConfig.Title + " ==");
            Console.Write(authRequestConfig.Reason + " [touch sensor: y] > ");
            var line = Console.ReadLine();
            Console.WriteLine();
            return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = line?.Trim().ToLowerInvariant() == "y" });
        }
    }
}
