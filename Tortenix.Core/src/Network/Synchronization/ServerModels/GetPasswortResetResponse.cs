/*
 * Password reset answer: a message and whether the reset succeeded.
 */
namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class GetPasswortResetResponse
    {
        public string Message { get; set; }
        public bool Ok { get; set; }
    }
}
