/*
 * Event payload copying a logged-in user's name, avatar and token; the parameterless constructor
 * leaves them null for setters to fill.
 */
using System;
using garlaria.engine.api.users;

namespace garlaria.engine.authentication
{
    public class LoginEventArgs : EventArgs
    {
        public LoginEventArgs()
        {
        }

        public LoginEventArgs(User user)
        {
            UserName = user.UserName;
            Avatar = user.Avatar;
            Token = user.Token;
        }

        public string UserName { get; set; }
        public string Avatar { get; set; }
        public string Token { get; set; }
    }
}
