/*
 * Login check answer: a first-login status code, a forced password change flag and whether the
 * login succeeded.
 */
namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class GetCheckBenutzerResponse
    {
        public int FirstLoginStatus { get; set; }
        public bool PasswortAenderungsZwang { get; set; }
        public bool LoginOk { get; set; }
    }
}
