/*
 * A saved broker login: user name, API key, and the last session token with its expiry, plus the
 * accounts under it. A new object starts with an empty PropAccounts list.
 */
using System;
using System.Collections.Generic;

namespace SierraStep.Models
{
    public class PropFirm
    {
        public int Id { get; set; }
        public string PropName { get; set; }
        public string Username { get; set; }
        public string Apikey { get; set; }
        public string AuthToken { get; set; }
        public DateTime AuthTokenExpiry { get; set; }
        public List<PropAccount> PropAccounts { get; set; } = new();
    }
}
