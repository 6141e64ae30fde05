/*
 * Login screen state: the LoginModel plus the entered user name, password and server URL.
 */
using Tortenix.Core.Models;

namespace Tortenix.Core.StateModels
{
    public class LoginState
    {
        public LoginModel Model { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string ServerUrl { get; set; }
    }
}
