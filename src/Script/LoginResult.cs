/*
 * Serializable holder for a login reply's status, user id, token and timestamp.
 */
using System;

namespace Controller
{
    [Serializable]
    public class LoginResult
    {
        public string status;
        public int userid;
        public string token;
        public string timestamp;
    }
}
